/*
 * Sets the player's level and XP to next level directly, rejecting levels outside the level table,
 * then saves.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Sets the player level; almost leaves 1 XP to the next level.</summary>
	public class FMetaCommandGrantPlayerLevel : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int Level { get; set; }
		public bool Almost { get; set; }

		public FMetaCommandGrantPlayerLevel()
		{
		}

		public FMetaCommandGrantPlayerLevel(int level, bool almost)
		{
			Level = level;
			Almost = almost;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			int xpToNextLevel = FMeta.PlayerLevelManager.GetXpToNextLevel(Level);
			// A level exists if it is at least 1 and the level below it still has XP to gain,
			// because a zero at Level - 1 marks that level as the last. For example, if level 10
			// needs 0 XP, Level 11 fails and Level 10 passes.
			if (Level < 1 || (Level > 1 && FMeta.PlayerLevelManager.GetXpToNextLevel(Level - 1) == 0))
				return Result(FMetaCommandValidity.GenericError, "Player level {0} does not exist", Level);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// With Almost set, XP to next level becomes 1 instead of the full amount. At a level
			// needing 0 XP the value stays 0 either way.
			playerMeta.ApplyChange(new FMetaChangePlayerLevel { Verb = MetaChangeVerb.Set, Level = Level, XpToNextLevel = Almost && xpToNextLevel > 0 ? 1 : xpToNextLevel }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			Level = reader.ReadInt();
			Almost = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Level);
			writer.Write(Almost);
		}
	}
}
