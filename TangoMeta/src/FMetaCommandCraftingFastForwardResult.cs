/// <summary>
/// Holds the result of a crafting fast-forward: the minutes skipped, a gem count and a per-minute
/// gem skip cost. These are written after the base result fields. ChildBinWrite and ChildBinRead
/// must keep the same order: base fields, a ushort version, two ints, then one float. The stream
/// carries no field tags, so a reader that drifts cannot find its place again.
/// </summary>
public class FMetaCommandCraftingFastForwardResult : FMetaCommandResult
{
    /// <summary>
    /// This field is never assigned, so it keeps the ushort default of 0 and every write emits
    /// version 0.
    /// </summary>
    private ushort cCurrentBinaryVersion;
    public int    FFMinutes            { get; set; }
    public int    FFGemCount           { get; set; }
    public float  FFGemSkipCostPerMinute { get; set; }
    
    public FMetaCommandCraftingFastForwardResult(){}
    
    public FMetaCommandCraftingFastForwardResult(int minutes, int gemCount, float gemSkipCostPerMinute)
    {
        // Only this constructor marks the result as Success; the parameterless constructor does
        // not set Validity.
        Validity          = FMetaCommandValidity.Success;
        FFMinutes         = minutes;
        FFGemCount        = gemCount;
        FFGemSkipCostPerMinute = gemSkipCostPerMinute;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        var version = reader.ReadUshort();

        FFMinutes            = reader.ReadInt();
        FFGemCount           = reader.ReadInt();
        FFGemSkipCostPerMinute = reader.ReadFloat();        
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.Write(FFMinutes);
        writer.Write(FFGemCount);
        writer.Write(FFGemSkipCostPerMinute);
    }
}
