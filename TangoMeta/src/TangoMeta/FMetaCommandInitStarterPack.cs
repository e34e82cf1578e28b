/*
 * Starts the starter-pack timer once. It requires the StarterPack feature and an unset expiration,
 * then sets the expiration from the time the command carries and saves.
 */
using System;

namespace TangoMeta
{
	/// <summary>Starts the starter-pack offer once the feature is unlocked: it expires StarterPackHours after the given time.</summary>
	public class FMetaCommandInitStarterPack : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public DateTime InitTimeUTC { get; set; }

		public FMetaCommandInitStarterPack()
		{
		}

		public FMetaCommandInitStarterPack(DateTime initTimeUTC)
		{
			InitTimeUTC = initTimeUTC;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			if ((playerMeta.UnlockedPlayerFeatures & PlayerFeatures.StarterPack) == 0)
				return Result(FMetaCommandValidity.GenericError, "The starter pack is not unlocked");
			// DateTime.MinValue marks an offer not yet started. Any other value means the offer
			// already started, so the command fails.
			if (playerMeta.StarterPackExpiration != DateTime.MinValue)
				return Result(FMetaCommandValidity.GenericError, "The starter pack offer started already; it expires at {0}", playerMeta.StarterPackExpiration);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The start time travels with the command rather than being read from a clock here, so
			// the predicting client and the server compute the same expiration. With
			// StarterPackHours at 48, a start at noon expires at noon two days later.
			playerMeta.ApplyChange(new FMetaChangeStarterPackExpiration { Verb = MetaChangeVerb.Set, Expiration = InitTimeUTC.AddHours(FMeta.GameVariables.StarterPackHours) }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			InitTimeUTC = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(InitTimeUTC);
		}
	}
}
