using System;
using System.Collections.Generic;

/// <summary>
/// Holds the player's lifetime counters. Every public FStatItem field is found by reflection in
/// Init, so a new counter only needs a new field here.
/// </summary>
public class FStat {
	protected int mSessionCount = 0;
	[Newtonsoft.Json.JsonProperty]
	public int SessionCount { get{ return mSessionCount; } protected set{ mSessionCount = value; OnStatChange();} }
	
	protected int mLifetimeSessionTime = 0;
	[Newtonsoft.Json.JsonProperty]
	public int LifetimeSessionTime { get { return mLifetimeSessionTime; } protected set { mLifetimeSessionTime = value; OnStatChange(); } }

	public FStatItemCounterInt ServerRequests = new FStatItemCounterInt();
	public FStatItemCounterInt WinGame = new FStatItemCounterInt();
	public FStatItemCounterInt WinCoOp = new FStatItemCounterInt();
	public FStatItemCounterInt WinPvP = new FStatItemCounterInt();
	public FStatItemCounterInt RabbitSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PirateSummons = new FStatItemCounterInt();
	public FStatItemCounterInt PeasantKills = new FStatItemCounterInt();
	public FStatItemCounterInt HeroKills = new FStatItemCounterInt();
	public FStatItemCounterInt TotemKills = new FStatItemCounterInt();
	public FStatItemCounterInt CardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt CheapCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt ExpensiveCardsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt SpellsPlayed = new FStatItemCounterInt();
	public FStatItemCounterInt StepsWalked = new FStatItemCounterInt();
	public FStatItemCounterInt DamageDone = new FStatItemCounterInt();
	public FStatItemCounterInt DamageReceived = new FStatItemCounterInt();

	/// <summary>
	/// Keyed by stat name: the field name for built-in counters, or the saved name for stats
	/// created by GetOrCreateStat or LoadXml.
	/// </summary>
	protected Dictionary<string, FStatItem> mItems = new Dictionary<string, FStatItem>();

	public FStat()
	{
	}

	/// <summary>
	/// Clears the dictionary and session totals before re-registering fields, so this resets
	/// everything except the values the counter objects themselves hold.
	/// </summary>
	public void PreInit()
	{
		mItems.Clear();

		mSessionCount = 0;
		mLifetimeSessionTime = 0;

		Init();
	}

	public void Init()
	{
		// For all public instance fields of FStat that are of type FStatItem, get the item
		// object, set its name to the field name, and add it to our mItems dictionary 
		var theseFields = typeof(FStat).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);

		foreach (var field in theseFields) {
			object statValue = field.GetValue(this);

			// A field declared as FStatItem but left null would pass this test and then fail when
			// its Name is set.
			if (typeof(FStatItem).IsAssignableFrom(field.FieldType)) {
				FStatItem statItem = statValue as FStatItem;
				// Store
				mItems[field.Name] = statItem;
				// Init name (used in logging toolwindow)
				statItem.Name = field.Name;
				// Add a "when-stat-changes" callback
				statItem.ChangeEvent -= OnStatChange;
				statItem.ChangeEvent += OnStatChange;
			}
		}
	}

	public event Action StatChangeEvent;

	/// <summary>
	/// Returns the existing stat even if it has a different type from T. Callers must not assume
	/// the result is a T.
	/// </summary>
	public FStatItem GetOrCreateStat<T>(string name) where T : FStatItem, new() {
		// Look in our dictionary for the item we want
		FStatItem stat = GetStat(name);
		if (stat != null) {
			return stat;
		}

		// Else create one
		stat = new T();

		// Store
		mItems[name] = stat;
		// Created stats get no ChangeEvent hookup, so changing them does not raise
		// StatChangeEvent.
		stat.Name = name;

		return stat;
	}

	public FStatItem GetStat(string name) {
		FStatItem item = null;
		mItems.TryGetValue(name, out item);
		return item;
	}

	public void LevelStart()
	{
		foreach (var kvp in mItems)
		{
			kvp.Value.LevelStart();
		}
	}

	public void SessionStart()
	{
		// The time between session start and last save is banked at the start of the next session.
		// For example, a start at 10:00:00 and a save at 10:05:00 add 300 seconds.
		int elapsedSessionSecs = 0;
		if (FApp.PlayerMeta != null) {
			elapsedSessionSecs = (int)(FApp.PlayerMeta.SessionSavedDateTime - FApp.PlayerMeta.SessionStartDateTime).TotalSeconds;
		}
		// A save timestamp earlier than the start, for example after a clock change, would
		// otherwise subtract time.
		if (elapsedSessionSecs < 0) {
			elapsedSessionSecs = 0;
		}
		LifetimeSessionTime += elapsedSessionSecs;

		++SessionCount;
		if (FApp.PlayerMeta != null) {
			// Reset only after the previous span has been banked above, so no interval is counted
			// twice.
			FApp.PlayerMeta.SessionStartDateTime = System.DateTime.UtcNow;
		}

		foreach (var kvp in mItems)
		{
			kvp.Value.SessionStart();
		}
	}

	public void Log()
	{
		foreach (var kvp in mItems)
		{
			kvp.Value.Log();
		}
	}

	public void SaveXml(System.Xml.XmlElement root)
	{
		root = root.AddChild("Stats");

		root.AddAttribute("SessionCount", mSessionCount);
		root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime);

		foreach (var kvp in mItems)
		{
			var statChild = root.AddChild("Stat", null, "Name", kvp.Key);

			statChild.AddAttribute("Type", kvp.Value.GetType().ToString());

			kvp.Value.SaveXml(statChild);
		}
	}

	/// <summary>
	/// Only this type name loads. The saved Type attribute comes from GetType().ToString(), which
	/// matches "FStatItemCounterInt" only while the class has no namespace; any other saved type is
	/// skipped by LoadXml.
	/// </summary>
	public Type GetTypeFromName(string typeName)
	{
		if (typeName == "FStatItemCounterInt") {
			return typeof(FStatItemCounterInt);
		}

		return null;
	}

	public void LoadXml(System.Xml.XmlElement root)
	{
		var statsChild = root.GetChild("Stats");
		if (statsChild == null) return;

		// Missing attributes keep the current in-memory values instead of zeroing them. The values
		// are written to the fields directly, so StatChangeEvent is not raised.
		mSessionCount = statsChild.GetAttrib("SessionCount", mSessionCount);
		mLifetimeSessionTime = statsChild.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime);

		foreach (System.Xml.XmlNode childNode in statsChild.ChildNodes)
		{
			if (childNode.NodeType != System.Xml.XmlNodeType.Element) continue;
			var child = childNode as System.Xml.XmlElement;

			// Get the stat name
			string statName = child.GetAttrib("Name");
			if (statName == null) continue;

			// Get the type name
			string typeName = child.GetAttrib("Type");
			if (typeName == null) continue;

			// Retrieve the type for that name
			Type typeForName = GetTypeFromName(typeName);
			if (typeForName == null) continue;

			// Find this stat in our known items
			FStatItem stat = GetStat(statName);
			if (stat != null) {
				// If the type is the wrong type -- bail.
				// We don't want to overwrite in-game FStats created with known types.
				// (Saved FStats may contain obsoleted FStat types.)
				if (typeForName != stat.GetType()) continue;
			} else {
				// If we didn't find the stat, create a new one of that type
				stat = (FStatItem)Activator.CreateInstance(typeForName);
				// Stats loaded this way are not hooked to OnStatChange, unlike reflected fields.
				mItems[statName] = stat;
				stat.Name = statName;
			}

			stat.LoadXml(child);
		}
	}

	protected void OnStatChange()
	{
		if (StatChangeEvent != null) StatChangeEvent();
	}

	// Convenience functions
	public void TrackCardPlayed(string cardName) {
	}
	public void TrackStepsWalked(int count) {
		StepsWalked.Add(count);
	}
	public void TrackDamageDone(int count) {
		DamageDone.Add(count);
	}
	public void TrackDamageReceived(int count) {
		DamageReceived.Add(count);
	}
} // End FStat
