/*
 * Skips crafting time for gems. The skip is capped at the seconds left until EndTime, rounded up,
 * and priced by FMeta.GetGemSkipCost, which also reports the minutes charged. The gem change and
 * the station's FastForward are applied only after the balance check passes; the station is then
 * updated and saved. The result reports the minutes, the gems and the per-minute rate.
 */
using System;

namespace TangoMeta
{
	/// <summary>Spends gems to bring a craft's finish that many seconds nearer (at most to now), charged by the started minute.</summary>
	public class FMetaCommandCraftingFastForward : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string StationGUID { get; set; }
		public int SecondsToFastForward { get; set; }

		public FMetaCommandCraftingFastForward()
		{
		}

		public FMetaCommandCraftingFastForward(string stationGUID, int secondsToFastForward)
		{
			StationGUID = stationGUID;
			SecondsToFastForward = secondsToFastForward;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Crafting; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FCraftingStation station = playerMeta.GetCraftingStation(StationGUID);
			// An idle station has no craft to skip.
			if (station == null || station.ReadyToUse)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting station '{0}' crafts nothing", StationGUID);
			// Example: with 90.2 seconds left, a request of 300 gives 91, while a request of 60
			// gives 60.
			int seconds = Math.Min(SecondsToFastForward, (int)Math.Ceiling((station.EndTime - DateTime.UtcNow).TotalSeconds));
			// The value is zero or less when the craft is already due or the request is not
			// positive.
			if (seconds <= 0)
				return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' has no time to skip", StationGUID);
			int minutes;
			int gems = FMeta.GetGemSkipCost(seconds, out minutes);
			// Refused before any change is made, so a failed check leaves the player untouched.
			if (playerMeta.Gems < gems)
				return Result(FMetaCommandValidity.InsufficientResources, "Skipping {0} minutes costs {1} gems, but player only has {2}", minutes, gems, playerMeta.Gems);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The cost is carried as -gems on a Decrement change, the same sign
			// FMetaCommandFuseFastForward uses.
			playerMeta.ApplyChange(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Gems", Quantity = -gems }, delta);
			station.FastForward(seconds);
			playerMeta.UpdateStation(station, delta);
			playerMeta.Save(true);
			return new FMetaCommandCraftingFastForwardResult(minutes, gems, FMeta.GameVariables.GemSkipCostPerMinute) { PlayerDelta = delta };
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, ignored; StationGUID and SecondsToFastForward follow, as written.
			reader.ReadUInt();
			StationGUID = reader.ReadNullableString();
			SecondsToFastForward = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(StationGUID);
			writer.Write(SecondsToFastForward);
		}
	}
}
