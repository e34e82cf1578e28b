/*
 * Makes one of the player's unlocked avatars current by committing an Update change with its name.
 * A name not in UnlockedAvatars, null included, is refused.
 */
namespace TangoMeta
{
	/// <summary>Shows one of the player's unlocked avatars.</summary>
	public class FMetaCommandSetCurrentAvatar : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string AvatarName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// The test is by exact name against the profile's list, which BinRead fills by turning
			// stored avatar DBIDs into names.
			if (!playerMeta.UnlockedAvatars.Contains(AvatarName))
				return Result(FMetaCommandValidity.GenericError, "Avatar '{0}' is not unlocked", AvatarName);
			return Success(playerMeta.CommitChanges(new FMetaChangeAvatar { Verb = MetaChangeVerb.Update, AvatarName = AvatarName }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			AvatarName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(AvatarName);
		}
	}
}
