using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>What a console history line is: a typed command, a saved one, or output, a warning or an error.</summary>
public enum FConsoleHistoryType { Command, SavedCommand, Output, Warning, Error }

/// <summary>A line of the console's history.</summary>
public class FConsoleHistoryEntry
{
	public FConsoleHistoryEntry(string text, FConsoleHistoryType textType)
	{
		Text = text;
		TextType = textType;
	}

	public string Text { get; private set; }
	public FConsoleHistoryType TextType { get; private set; }
}

/// <summary>
/// The debug console's core: the history of commands and output, and the commands it runs. A command is a
/// name and an argument: "flow NAME" starts a forced flow on the hub (a part of its key will do),
/// "cheatquest QUEST" completes a quest through the meta server (which refuses it unless it allows
/// restricted commands), "fpsgraph [off]" shows (or hides) the frame-time graph on the debug page. An unknown
/// command is reported as an error.
/// </summary>
public static class FConsoleCore
{
	static readonly List<FConsoleHistoryEntry> sHistory = new List<FConsoleHistoryEntry>();

	static readonly Dictionary<string, Action<string>> sCommands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase)
	{
		{ "flow", name => FApp.HUD.PageBlade.StartFlow(name) },
		{ "fpsgraph", argument => FFPSGraph.Enable(argument != "off") },
		{ "cheatquest", name => FApp.MetaManager.CallCheatQuest(name, (command, result) =>
			{
				if (result.WasSuccessful())
					Output("Quest '" + name + "' completed");
				else
					Error("cheatquest refused: " + result.Validity + (string.IsNullOrEmpty(result.Detail) ? string.Empty : " (" + result.Detail + ")"));
			}, false) },
	};

	public static event Action<string> OutputEvent;
	public static event Action<string> WarningEvent;
	public static event Action<string> ErrorEvent;
	public static event Action<string> CommandExecutedEvent;

	public static List<FConsoleHistoryEntry> History { get { return sHistory; } }

	/// <summary>Runs a command line; with echo the line itself goes into the history first.</summary>
	public static void Execute(string text, bool echo)
	{
		if (echo)
			sHistory.Add(new FConsoleHistoryEntry(text, FConsoleHistoryType.Command));
		string line = text.Trim();
		int space = line.IndexOf(' ');
		string name = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		Action<string> command;
		if (sCommands.TryGetValue(name, out command))
			command(argument);
		else
			Error("Unknown command: " + name);
		if (CommandExecutedEvent != null)
			CommandExecutedEvent(text);
	}

	public static void Output(string text) { Add(text, FConsoleHistoryType.Output, OutputEvent); Debug.Log(text); }
	public static void Warning(string text) { Add(text, FConsoleHistoryType.Warning, WarningEvent); Debug.LogWarning(text); }
	public static void Error(string text) { Add(text, FConsoleHistoryType.Error, ErrorEvent); Debug.LogError(text); }

	static void Add(string text, FConsoleHistoryType type, Action<string> handler)
	{
		sHistory.Add(new FConsoleHistoryEntry(text, type));
		if (handler != null)
			handler(text);
	}
}
