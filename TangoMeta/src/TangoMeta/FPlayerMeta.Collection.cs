using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;

namespace TangoMeta
{
/// <summary>What the play, collection and deck pages read of the profile.</summary>
public partial class FPlayerMeta
{
	event Action<int, int> mNewCardEvent;
	event Action<string, int> mRemoveCardEvent;
	event Action<string, int> mNewShardEvent;

	/// <summary>The manager that runs commands on this profile.</summary>
	public FMetaManager MetaManager { get; set; }

	/// <summary>Extra rewards a pack opening brought, shown with its loot.</summary>
	public List<FMetaChange> SpecialRewards { get; } = new List<FMetaChange>();

	/// <summary>Cards added: their DBID and the count added.</summary>
	public void AddNewCardEvent(Action<int, int> handler) { mNewCardEvent -= handler; mNewCardEvent += handler; }

	/// <summary>Cards removed: their name and the count removed (below 0: all).</summary>
	public void AddRemoveCardEvent(Action<string, int> handler) { mRemoveCardEvent -= handler; mRemoveCardEvent += handler; }

	public void AddNewShardEvent(Action<string, int> handler) { mNewShardEvent -= handler; mNewShardEvent += handler; }

	void RaiseCardEvent(string cardName, int count)
	{
		FSimProtoCard card = FSimProtoCardManager.GetProtoCard(cardName);
		if (count > 0 && mNewCardEvent != null && card != null)
			mNewCardEvent(card.DBID, count);
		else if (count <= 0 && mRemoveCardEvent != null)
			mRemoveCardEvent(cardName, -count);
	}

	void RaiseShardEvent(string shardName, int count)
	{
		if (mNewShardEvent != null)
			mNewShardEvent(shardName, count);
	}

	public int GetCardsEarned(int cardDBID)
	{
		int count;
		mCardsEarned.TryGetValue(cardDBID, out count);
		return count;
	}

	/// <summary>Over the faction's deck cards: the copies decks may hold (total) and those the player owns of them (available).</summary>
	public void GetSlottableCardCount(FSimFaction faction, out int total, out int available)
	{
		List<FSimProtoCard> cards = new List<FSimProtoCard>();
		FSimProtoCardManager.GetProtoCardsByFactionDBID(faction.DBID, true, cards);
		total = cards.Sum(c => c.DeckLimit);
		available = cards.Sum(c => Math.Min(CardsOwned(c.Name), c.DeckLimit));
	}

	/// <summary>The reward cards whose next copy can be collected now.</summary>
	public int GetNumRewardCardsReady(FMetaRequirementData data)
	{
		return FMeta.MetaCardManager.RewardCards.Values.Count(r => { FMetaRewardCardLevel level = GetCardRewardAvailable(r); return level != null && level.IsReadyToCollect(data); });
	}

	/// <summary>An option of the card's looks is owned, or all its requirements are met.</summary>
	public bool GetCardVanityOptionAvailable(FMetaRequirementData data, FProtoVanityCard vanityCard, int optionDBID)
	{
		FProtoVanityCardOption option;
		return mVanityOptionsOwned.Contains(optionDBID) || (vanityCard.VanityOptions.TryGetValue(optionDBID, out option) && option.VanityRequirements.All(r => r.Check(data)));
	}

	public bool HasNewInventory(NewThingCategory category, int value) { return IsNewThing(category, value); }

	/// <summary>A feature unlocked and not yet looked at (a new thing of its bit).</summary>
	public bool HasNewFeature(PlayerFeatures feature)
	{
		return IsPlayerFeatureUnlocked(feature) && IsNewThing(NewThingCategory.Misc, (int)Math.Log((ulong)feature, 2));
	}


	/// <summary>The unlocked campaign (or challenge) levels, in the order they were unlocked.</summary>
	public List<FLevelInfo> GetUnlockedLevels(bool campaign) { return (campaign ? mCampaignLevels : mChallengeLevels).Values.ToList(); }

	public int GetNewThingCount(NewThingCategory category) { return NewThingCollection.Count(category); }


	public FSimDeck GetCurrentSimDeck() { return SimDecks.GetDeck(SimDecks.CurrentDeckName); }

	public FSimDeck GetSimDeck(string deckName) { return SimDecks.GetDeck(deckName); }

	/// <summary>The duel chest being filled and its state: on cooldown, full (Complete), filling, or none.</summary>
	public DuelChestState GetDuelChestState(out FDuelChest chest)
	{
		chest = FMeta.RewardChestManager.GetDuelChest(DuelChestDBID);
		if (chest == null)
			return DuelChestState.NoChest;
		if (DuelChestCooldown > DateTime.UtcNow)
			return DuelChestState.Cooldown;
		return DuelChestPoints >= chest.Points ? DuelChestState.Complete : DuelChestState.Normal;
	}



	public bool CanRedeemGemPass()
	{
		int seconds, day;
		return HasGemPass() && GemPass.DetermineClaimStatus(DateTime.UtcNow, out seconds, out day);
	}

}

}
