/*
 * Skips a named quest. It looks the quest up in the player's quests and refuses it when it is
 * complete, already on cooldown or not marked Skipable. Otherwise it commits the cooldown change
 * that FMetaChangeQuest.CreateCooldown builds for it.
 */
namespace TangoMeta
{
	/// <summary>Gives up an unfinished quest that allows it: the quest goes on cooldown and its slot is refilled after.</summary>
	public class FMetaCommandSkipQuest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string QuestName { get; set; }

		public FMetaCommandSkipQuest()
		{
		}

		public FMetaCommandSkipQuest(string questName) { QuestName = questName; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FQuest quest;
			// An empty name and an unknown name give the same GenericError. FCoreUtil.Valid is
			// tested first, and the || stops there, so TryGetValue is never reached for a name
			// that fails it.
			if (!FCoreUtil.Valid(QuestName) || !playerMeta.Quests.TryGetValue(QuestName, out quest))
				return Result(FMetaCommandValidity.GenericError, "Player has no quest '{0}'", QuestName);
			// The refusal message carries quest.State, so the log shows which state blocked the
			// skip.
			if (quest.Complete || quest.OnCooldown || !quest.Quest.Skipable)
				return Result(FMetaCommandValidity.GenericError, "Quest '{0}' cannot be skipped in state {1}", QuestName, quest.State);
			FMetaChangeQuest cooldown = FMetaChangeQuest.CreateCooldown(quest);
			return Success(playerMeta.CommitChanges(cooldown));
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
