using System;
using System.Xml;

/// <summary>One lifetime stat of FStat: named, saved to and read from its &lt;Stat&gt; element, reset per level and session.</summary>
public abstract class FStatItem
{
	public string Name { get; set; }

	/// <summary>Raised whenever the stat's value changes.</summary>
	public event Action ChangeEvent;

	protected void OnChange()
	{
		if (ChangeEvent != null)
			ChangeEvent();
	}

	public abstract void LevelStart();
	public abstract void SessionStart();
	public abstract void Log();
	public abstract void SaveXml(XmlElement element);
	public abstract void LoadXml(XmlElement element);
}

/// <summary>A counter: its lifetime total (the saved value) and the counts since the session and the level began.</summary>
public class FStatItemCounterInt : FStatItem
{
	public int Value { get; private set; }
	public int SessionValue { get; private set; }
	public int LevelValue { get; private set; }

	public void Add(int count)
	{
		Value += count;
		SessionValue += count;
		LevelValue += count;
		OnChange();
	}

	public override void LevelStart() { LevelValue = 0; }
	public override void SessionStart() { SessionValue = 0; }
	public override void Log() { FCoreUtil.Log("Stat {0}: {1} (session {2}, level {3})", Name, Value, SessionValue, LevelValue); }
	public override void SaveXml(XmlElement element) { element.AddAttribute("Value", Value); }
	public override void LoadXml(XmlElement element) { Value = element.GetAttrib("Value", Value); }
}
