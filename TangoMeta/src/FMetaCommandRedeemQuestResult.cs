/*
 * Reports a redeemed quest: its name, its resulting state and the list of meta changes. After the
 * base fields and a ushort version, the name is written, then the state as an int, then the change
 * list. Reading follows that same order and passes None as the enum default for the state.
 */
using System.Collections.Generic;


public class FMetaCommandRedeemQuestResult : FMetaCommandResult
{
    private const ushort cCurrentBinaryVersion = 0;

    public string QuestName { get; set; }

    /// <summary>
    /// These setters are protected, so outside code sets them only through the constructor or
    /// through deserialization.
    /// </summary>
    public FQuest.States QuestState { get; protected set; }
    
    public List<FMetaChange > ListMetaChange { get; protected set; }

    public FMetaCommandRedeemQuestResult(){}

    public FMetaCommandRedeemQuestResult(string questName, FQuest.States questState, List<FMetaChange> listMetaChange)
    {
        QuestName       = questName;
        QuestState      = questState;
        ListMetaChange  = listMetaChange;
    }


    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        reader.ReadUshort(); //version
        this.QuestName      = reader.ReadNullableString();
        this.QuestState     = reader.ReadUnremappedEnumFromInt<FQuest.States>(FQuest.States.None);
        this.ListMetaChange = FMetaChange.ReadList(reader, true);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(QuestName);
        // The enum is written as its int value; ChildBinRead reads it back with
        // ReadUnremappedEnumFromInt.
        writer.Write((int)QuestState);
        FMetaChange.WriteList(writer, ListMetaChange);
    }
}
