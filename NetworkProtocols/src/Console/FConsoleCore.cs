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
/// restricted commands). An unknown command is reported as an error; warnings logged while a command runs are its warnings.
/// </summary>
public static class FConsoleCore
{
	static readonly List<FConsoleHistoryEntry> sHistory = new List<FConsoleHistoryEntry>();

	static readonly Dictionary<string, Action<string>> sCommands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase)
	{
		{ "flow", name => FApp.HUD.PageBlade.StartFlow(name) },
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
		{
			Application.logMessageReceived += AddLoggedWarning;
			command(argument);
			Application.logMessageReceived -= AddLoggedWarning;
		}
		else
			Error("Unknown command: " + name);
		if (CommandExecutedEvent != null)
			CommandExecutedEvent(text);
	}

	public static void Output(string text) { Add(text, FConsoleHistoryType.Output, OutputEvent); Debug.Log(text); }
	public static void Error(string text) { Add(text, FConsoleHistoryType.Error, ErrorEvent); Debug.LogError(text); }

	/// <summary>A warning the game logs while a command runs goes into the history as the command's warning.</summary>
	static void AddLoggedWarning(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Warning)
			Add(condition, FConsoleHistoryType.Warning, WarningEvent);
	}

	static void Add(string text, FConsoleHistoryType type, Action<string> handler)
	{
		sHistory.Add(new FConsoleHistoryEntry(text, type));
		if (handler != null)
			handler(text);
	}
}
