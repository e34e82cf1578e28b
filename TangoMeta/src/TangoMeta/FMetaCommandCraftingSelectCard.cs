/*
 * Records which card a craft will give. The card must be one of the choices
 * FMetaCommandCraftingGetChoices.GetChoices returns for the station. The choice is stored on the
 * station with SelectCard, recorded in the delta and saved. FMetaCommandCraftingCollect later
 * refuses a station whose CardDBID is still 0.
 */
using System.Linq;

namespace TangoMeta
{
	/// <summary>Picks the card a craft gives from its choices (see FMetaCommandCraftingGetChoices).</summary>
	public class FMetaCommandCraftingSelectCard : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string StationGUID { get; set; }
		public int CardDBID { get; set; }

		public FMetaCommandCraftingSelectCard()
		{
		}

		public FMetaCommandCraftingSelectCard(string stationGUID, int cardDBID)
		{
			StationGUID = stationGUID;
			CardDBID = cardDBID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Crafting; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FCraftingStation station = playerMeta.GetCraftingStation(StationGUID);
			// Any card outside the station's choices is refused before the station changes.
			if (!FMetaCommandCraftingGetChoices.GetChoices(station).Any(c => c.DBID == CardDBID))
				return Result(FMetaCommandValidity.InvalidCraftData, "Card {0} is not a choice of crafting station '{1}'", CardDBID, StationGUID);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Changes the station object; UpdateStation then records it in the delta.
			station.SelectCard(CardDBID);
			playerMeta.UpdateStation(station, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, ignored; StationGUID and CardDBID follow in write order.
			reader.ReadUInt();
			StationGUID = reader.ReadNullableString();
			CardDBID = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(StationGUID);
			writer.Write(CardDBID);
		}
	}
}
