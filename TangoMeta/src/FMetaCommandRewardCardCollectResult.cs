/*
 * Carries the meta changes from collecting a reward card. The parameterless constructor starts
 * with an empty list. ChildBinRead replaces it with the list read after the base fields and a
 * ushort version, and ChildBinWrite writes them in that same order.
 */
using System.Collections.Generic;



public class FMetaCommandRewardCardCollectResult : FMetaCommandResult
{
    /// <summary>
    /// This field is never assigned, so the version written is always 0.
    /// </summary>
    private ushort cCurrentBinaryVersion;
    public List<FMetaChange> LootResults { get; set; }
    

    public FMetaCommandRewardCardCollectResult()
    {
        LootResults = new List<FMetaChange>();
    }
    
    /// <summary>
    /// The given list is stored by reference rather than copied.
    /// </summary>
    public FMetaCommandRewardCardCollectResult(List<FMetaChange> results )
    {
        Validity = FMetaCommandValidity.Success;
        LootResults = results;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        var version = reader.ReadUshort();

        LootResults = FMetaChange.ReadList( reader, false );
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        FMetaChange.WriteList( writer, LootResults );
    }
}
