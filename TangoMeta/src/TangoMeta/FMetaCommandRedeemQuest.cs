/*
 * Redeems a completed quest. It looks the quest up by name in the player's quests and commits its
 * reward and a cooldown change together. It returns a result naming the quest, its new Cooldown
 * state and the reward.
 */
using System.Collections.Generic;

namespace TangoMeta
{
	/// <summary>Grants a completed quest's reward and puts the quest on cooldown; server only.</summary>
	public class FMetaCommandRedeemQuest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string QuestName { get; set; }

		public FMetaCommandRedeemQuest()
		{
		}

		public FMetaCommandRedeemQuest(string questName) { QuestName = questName; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FQuest quest;
			// A name that FCoreUtil.Valid rejects fails before the lookup, with the same
			// GenericError as a quest the player does not have.
			if (!FCoreUtil.Valid(QuestName) || !playerMeta.Quests.TryGetValue(QuestName, out quest))
				return Result(FMetaCommandValidity.GenericError, "Player has no quest '{0}'", QuestName);
			if (!quest.Complete)
				return Result(FMetaCommandValidity.GenericError, "Quest '{0}' is not complete", QuestName);
			FMetaChangeQuest cooldown = FMetaChangeQuest.CreateCooldown(quest);
			// Reward and cooldown are committed in one call so both land in the same delta. An
			// incomplete quest never reaches this point.
			FMetaCommandDelta delta = playerMeta.CommitChanges(quest.Quest.Reward, cooldown);
			// The result is built directly rather than through Success so it can carry the quest
			// name, state and reward list. Validity and PlayerDelta are therefore set here by
			// hand.
			return new FMetaCommandRedeemQuestResult(QuestName, FQuest.States.Cooldown, new List<FMetaChange> { quest.Quest.Reward }) { Validity = FMetaCommandValidity.Success, PlayerDelta = delta };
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
