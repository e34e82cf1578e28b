// Stand-in for the game server's ranked seasons: a season ends when the end time on the account's profile
// (RankedSeasonEndOn) has passed. The server then pushes PushSeasonRollOver to the account (the old season with
// its score and peak, the next season, and whether the peak earned a season reward), and pushes it again at each
// sign-in until the profile has moved to the new season (FMetaCommandApplySeasonRolloverChanges).
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;

namespace TangoServers
{
	public class SeasonRollovers
	{
		readonly Dictionary<ulong, PushSeasonRollOver> mPending = new Dictionary<ulong, PushSeasonRollOver>();

		/// <summary>The pushes due after a batch of the account: a season that has just ended, or at sign-in (an Init) one not applied yet.</summary>
		public List<BotNetMessage> AfterBatch(MetaAccountStore.Account account, FMetaCommandBatch batch)
		{
			List<BotNetMessage> pushes = new List<BotNetMessage>();
			FPlayerMeta meta = account.PlayerMeta;
			ulong id = account.Info.AccountId;
			PushSeasonRollOver push;
			if (meta == null)
				return pushes;
			if (mPending.TryGetValue(id, out push) && meta.RankedSeasonID >= push.NewSeasonID)
				mPending.Remove(id);
			if (!mPending.ContainsKey(id) && meta.RankedSeasonEndOn != DateTime.MinValue && meta.RankedSeasonEndOn <= DateTime.UtcNow)
			{
				pushes.Add(mPending[id] = new PushSeasonRollOver
				{
					OldSeasonID = meta.RankedSeasonID, NewSeasonID = meta.RankedSeasonID + 1, OldScore = (uint)meta.RankedScore, PeakScore = (uint)meta.PeakScore,
					EligibleForRewards = FMeta.RewardChestManager.SeasonRewards.Any(r => r.MinPeakScore <= meta.PeakScore),
				});
				// The new season has no end set here.
				meta.RankedSeasonEndOn = DateTime.MinValue;
			}
			else if (mPending.TryGetValue(id, out push) && batch.Commands.Any(c => c is FMetaCommandInit))
				pushes.Add(push);
			return pushes;
		}
	}
}
