/*
 * Lets a restricted command mark one of the player's existing quests complete, with its stored
 * progress at its goal. It does this by editing the change the quest itself produces and
 * committing it.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Restricted: completes one of the player's quests at once, ready to redeem.</summary>
	public class FMetaCommandCheatQuest : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string QuestName { get; set; }

		public FMetaCommandCheatQuest()
		{
		}

		public FMetaCommandCheatQuest(string questName) { QuestName = questName; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FQuest quest;
			// A name that fails FCoreUtil.Valid, or that is not among the player's quests, is
			// refused and nothing is changed.
			if (!FCoreUtil.Valid(QuestName) || !playerMeta.Quests.TryGetValue(QuestName, out quest))
				return Result(FMetaCommandValidity.GenericError, "Player has no quest '{0}'", QuestName);
			// Starting from quest.ToChange keeps the quest's other fields as they are; only State
			// and StoredProgress are overwritten.
			FMetaChangeQuest complete = quest.ToChange();
			complete.State = FQuest.States.Complete;
			complete.StoredProgress = quest.Goal;
			return Success(playerMeta.CommitChanges(complete));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			QuestName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(QuestName);
		}
	}
}
