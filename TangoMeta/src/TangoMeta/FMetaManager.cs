namespace TangoMeta
{
	/// <summary>
	/// Gives a command the profile, statistics, session and platform it runs against. This base is the
	/// authoritative (server) side: it is master, and its results carry deltas for the client; the client's
	/// manager extends it.
	/// </summary>
	public class FMetaManager
	{
		protected FPlayerMeta mPlayerMeta;
		protected IPlayerStats mPlayerStats;
		protected FTangoSession mSession;
		protected bool mNullified;

		FStatsManager mStatsManager;
		readonly FServerPlatformManager mServerPlatformManager;
		readonly ITangoMetaDatabase mMetaDatabase;

		public FMetaManager()
		{
		}

		public FMetaManager(FPlayerMeta playerMeta, IPlayerStats playerStats, FTangoSession session, FServerPlatformManager serverPlatformManager, ITangoMetaDatabase metaDatabase = null)
		{
			SetPlayerMeta(playerMeta, true);
			mPlayerStats = playerStats;
			mSession = session;
			mServerPlatformManager = serverPlatformManager;
			mMetaDatabase = metaDatabase;
		}

		public virtual bool IsMaster { get { return true; } }

		public virtual bool IsServer { get { return true; } }

		public virtual bool ReturnDeltas { get { return true; } }

		/// <summary>True while a command runs locally, so commands it starts are not queued again.</summary>
		public bool CommandIsExecutingLocally { get; set; }

		public bool LogCommandJourneyEvents { get; set; }

		public FPlayerMeta GetPlayerMeta() { return mPlayerMeta; }

		public FTangoSession GetSession() { return mSession; }

		/// <summary>The manager over the current statistics, or null when there are none.</summary>
		public FStatsManager GetStatsManager()
		{
			if (mPlayerStats == null)
				return null;
			if (mStatsManager == null || mStatsManager.PlayerStatsReadable != mPlayerStats)
				mStatsManager = new FStatsManager(mPlayerStats);
			return mStatsManager;
		}

		public virtual FServerPlatformManager GetServerPlatformManager() { return mServerPlatformManager; }

		public virtual ITangoMetaDatabase GetMetaDatabase() { return mMetaDatabase; }

		/// <summary>Raised with the profile when SetPlayerMeta takes one.</summary>
		public event System.Action<FPlayerMeta> PlayerMetaSet;

		/// <summary>With replace false, a profile already held is kept.</summary>
		public void SetPlayerMeta(FPlayerMeta playerMeta, bool replace)
		{
			if (!replace && mPlayerMeta != null)
				return;
			mPlayerMeta = playerMeta;
			if (mPlayerMeta != null)
				mPlayerMeta.MetaManager = this;
			if (PlayerMetaSet != null)
				PlayerMetaSet(playerMeta);
		}

		public void SetPlayerStats(IPlayerStats playerStats, bool replace)
		{
			if (replace || mPlayerStats == null)
				mPlayerStats = playerStats;
		}

		/// <summary>Lets a nullified manager work again.</summary>
		public virtual void Reinitialize() { mNullified = false; }

		/// <summary>Drops the profile and statistics.</summary>
		public virtual void Reset()
		{
			mPlayerMeta = null;
			mPlayerStats = null;
		}

		public virtual void HandleCommandResult(FMetaCommand command, FMetaCommandResult result)
		{
			if (LogCommandJourneyEvents)
				FCoreUtil.Log("COMMANDJOURNEY: {0} answered {1}", command.GetType().Name, result);
		}
	}
}
