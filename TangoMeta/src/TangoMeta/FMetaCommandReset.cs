/*
 * Replaces the player's profile with a fresh one under the same user name, or with a frozen
 * profile loaded from a file beside the save file. It then resets the statistics, saves, and
 * answers with the whole new state marked as new. Path.GetFileName drops any directory part of
 * FrozenStateID, so the file is looked for only in the save file's directory.
 */
using System.IO;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>
	/// Restricted: starts the player over, from a fresh profile under the same name, or from the frozen state
	/// FrozenStateID names: a profile saved beside the player's own. Answers with the whole state, as Init does.
	/// </summary>
	public class FMetaCommandReset : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string FrozenStateID { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		public override bool IgnoresConcernLevel() { return true; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			if (playerMeta == null)
				return Result(FMetaCommandValidity.InternalError, "No profile to reset");
			FPlayerMeta reset = new FPlayerMeta { UserName = playerMeta.UserName };
			if (FCoreUtil.Valid(FrozenStateID))
			{
				// With no SavePath there is no directory to look in, so path is null and a named
				// frozen state fails with MissingParameters.
				string path = playerMeta.SavePath == null ? null : Path.Combine(Path.GetDirectoryName(playerMeta.SavePath), Path.GetFileName(FrozenStateID));
				reset = path != null && File.Exists(path) ? FPlayerMeta.Load(path) : null;
				if (reset == null)
					return Result(FMetaCommandValidity.MissingParameters, "No frozen state '{0}'", FrozenStateID);
			}
			// The new profile takes the old one's SavePath, whether it was made fresh or loaded
			// from the frozen file.
			reset.SavePath = playerMeta.SavePath;
			metaManager.SetPlayerMeta(reset, true);
			metaManager.SetPlayerStats(new FPlayerStats(), true);
			reset.Save(overrideCommandProtection: true);
			return new FMetaCommandInitResult(reset, (FPlayerStats)metaManager.GetStatsManager().PlayerStatsReadable, true);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			FrozenStateID = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(FrozenStateID);
		}
	}
}
