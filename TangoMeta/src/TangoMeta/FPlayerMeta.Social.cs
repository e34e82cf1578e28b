using TangoSim;

namespace TangoMeta
{
	/// <summary>
	/// The profile members the social, guild and chat parts of the client read.
	/// </summary>
	public partial class FPlayerMeta
	{
		/// <summary>
		/// The player's name as others see it, without the "#n" that tells players of one name apart.
		/// </summary>
		public string UserFriendlyName { get { return GetUserFriendlyName(UserName); } }

		public static string GetUserFriendlyName(string userName)
		{
			int hash = userName == null ? -1 : userName.LastIndexOf('#');
			return hash > 0 ? userName.Substring(0, hash) : userName;
		}

		/// <summary>
		/// Whether the current deck can be played: there is one and it is full.
		/// </summary>
		public bool HasValidDeck()
		{
			FSimDeck deck = GetCurrentSimDeck();
			return deck != null && deck.GetIsDeckFull();
		}

		/// <summary>
		/// Shards of the card with that DBID, as the server names them ("Shard.id"); an unknown DBID
		/// changes nothing.
		/// </summary>
		public void AddShard(int shardDBID, int quantity)
		{
			FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
			if (card != null)
				AddShard(card.Name, quantity);
		}

		public void RemoveShard(int shardDBID, int count)
		{
			FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
			if (card != null)
				RemoveShard(card.Name, count);
		}
	}
}
