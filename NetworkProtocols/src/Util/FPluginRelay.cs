using System;
using System.IO;
using System.Linq;

/// <summary>Requests the native platform plugins would serve; a bug report is written as a text file in the data folder.</summary>
public static class FPluginRelay
{
	/// <summary>Writes the console history to BugReport-(time).txt in the data folder.</summary>
	public static void ReportBug()
	{
		string path = Path.Combine(FUtil.PersistentDataPath, "BugReport-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + ".txt");
		File.WriteAllLines(path, FConsoleCore.History.Select(entry => entry.TextType + ": " + entry.Text));
		FConsoleCore.Output("Bug report written to " + path);
	}
}
