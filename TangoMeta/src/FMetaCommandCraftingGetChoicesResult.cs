/*
 * Returns the card choices for one crafting slot. The result is either built as Success by the
 * constructor or filled from the stream by ChildBinRead. Writing emits the base fields, a ushort
 * version, the change list and then the slot int, and reading consumes them in that same order.
 */
using System.Collections.Generic;



public class FMetaCommandCraftingGetChoicesResult : FMetaCommandResult
{
    private ushort cCurrentBinaryVersion;

    public List<FMetaChange> CardChoices { get; set; }
    public int CraftingSlot { get; set; }

    public FMetaCommandCraftingGetChoicesResult(){}
    
    /// <summary>
    /// The list is stored by reference, so later changes to the caller's list also show up in
    /// CardChoices.
    /// </summary>
    public FMetaCommandCraftingGetChoicesResult(List<FMetaChange > results, int slot)
    {
        Validity = FMetaCommandValidity.Success;
        CardChoices = results;
        CraftingSlot = slot;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        var version = reader.ReadUshort();

        CardChoices = FMetaChange.ReadList(reader, true);
        CraftingSlot = reader.ReadInt();
        
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        FMetaChange.WriteList(writer, CardChoices);
        writer.Write(CraftingSlot);
    }
}
