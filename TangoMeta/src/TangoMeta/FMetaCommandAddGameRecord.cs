/*
 * Records a finished game. FGameRecord holds the game's UTC time, the opponent's name and the
 * outcome. The command applies the record to the player meta as a Create change, saves, and
 * returns the delta. Both the record and the command serialize their fields in a fixed order that
 * reads must mirror.
 */
using System;

namespace TangoMeta
{
	/// <summary>One game in the player's record.</summary>
	public class FGameRecord : IBinReadWrite
	{
		public DateTime PlayedOnUtc { get; set; }
		public string OpponentName { get; set; }
		public bool Won { get; set; }

		public bool BinRead(FBinReader reader)
		{
			PlayedOnUtc = reader.ReadDateTime();
			OpponentName = reader.ReadString();
			Won = reader.ReadBool();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(PlayedOnUtc);
			writer.Write(OpponentName);
			writer.Write(Won);
		}
	}

	/// <summary>Adds a game to the player's record.</summary>
	public class FMetaCommandAddGameRecord : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public FGameRecord GameRecord { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// A missing record, including one read back as null, is refused before anything
			// changes.
			if (GameRecord == null)
				return Result(FMetaCommandValidity.MissingParameters, "No game record");

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.ApplyChange(new FMetaChangeGameRecord { Verb = MetaChangeVerb.Create, GameRecord = GameRecord }, delta);
			// The change is applied into the delta before the save, so the returned delta lists
			// what was saved.
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The record is read with the same flag it is written with, so a null record survives
			// the round trip.
			GameRecord = reader.ReadBinaryObject<FGameRecord>(true);
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(GameRecord, true);
		}
	}
}
