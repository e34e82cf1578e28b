using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>The player's lifetime stats on this device: read at the start, a session counted at each Init, written to Stats.xml.</summary>
public partial class FApp
{
	public static FStat Stat { get; private set; }

	static string StatPath { get { return Path.Combine(Application.persistentDataPath, "Stats.xml"); } }

	/// <summary>The stats saved on this device, or new ones when none are saved.</summary>
	static FStat LoadStat()
	{
		FStat stat = new FStat();
		stat.Init();
		if (File.Exists(StatPath))
		{
			XmlDocument document = new XmlDocument();
			document.Load(StatPath);
			stat.LoadXml(document.DocumentElement);
		}
		return stat;
	}

	static void SaveStat()
	{
		XmlDocument document = new XmlDocument();
		Stat.SaveXml((XmlElement)document.AppendChild(document.CreateElement("Profile")));
		document.Save(StatPath);
	}
}
