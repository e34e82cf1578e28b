// Stand-in for the Unity engine's player loop and services (Time, Debug, Application, Input).
// Not the engine: EngineHost is the frame loop a host would run (Awake on AddComponent, Start once,
// then Update/LateUpdate and coroutines on every live MonoBehaviour each frame, advancing Time).
// Input is what the host (the example) feeds in; Debug writes to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();

		/// <summary>Raised after every frame: lets a host poll the app's state.</summary>
		public static event Action FrameEnded;

		public static bool QuitRequested { get; set; }

		internal static void Register(GameObject go) { sObjects.Add(go); }
		internal static void Unregister(GameObject go) { sObjects.Remove(go); }
		internal static GameObject[] AllGameObjects() { return sObjects.ToArray(); }

		/// <summary>The scene's root objects, in creation order.</summary>
		public static GameObject[] RootObjects()
		{
			return sObjects.FindAll(go => go.transform.parent == null).ToArray();
		}

		internal static void ScheduleDestroy(Object obj, float delay) { sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void Awaken(MonoBehaviour mb)
		{
			Invoke(mb, "Awake");
			if (mb.isActiveAndEnabled)
				Invoke(mb, "OnEnable");
		}

		/// <summary>Calls a lifecycle message by name, the way the engine does (any visibility, no arguments).</summary>
		internal static object Invoke(MonoBehaviour mb, string message)
		{
			Type type = mb.GetType();
			string key = type.FullName + ":" + message;
			MethodInfo method;
			if (!sMethods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				sMethods[key] = method;
			}
			if (method == null)
				return null;
			try
			{
				object result = method.Invoke(mb, null);
				System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
				if (routine != null)
					mb.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>Runs one frame: Start for new behaviours, Update, coroutines, LateUpdate, then pending destroys.</summary>
		public static void Frame(float deltaTime)
		{
			Input.BeginFrame();
			Time.Advance(deltaTime);
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject go in sObjects.ToArray())
				if (!go.mDestroyed && go.activeInHierarchy)
					foreach (Component c in go.Components)
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.mDestroyed && mb.enabled)
							live.Add(mb);
					}
			foreach (MonoBehaviour mb in live)
				if (!mb.mStarted && !mb.mDestroyed)
				{
					mb.mStarted = true;
					Invoke(mb, "Start");
				}
			foreach (MonoBehaviour mb in live)
				if (!mb.mDestroyed)
					Invoke(mb, "Update");
			foreach (MonoBehaviour mb in live)
				foreach (Coroutine co in mb.mCoroutines.ToArray())
				{
					co.Step();
					if (co.Done)
						mb.mCoroutines.Remove(co);
				}
			foreach (MonoBehaviour mb in live)
				if (!mb.mDestroyed)
					Invoke(mb, "LateUpdate");
			foreach (KeyValuePair<Object, float> pending in sPendingDestroy.ToArray())
				if (pending.Value <= Time.time)
				{
					sPendingDestroy.Remove(pending);
					pending.Key.DestroyNow();
				}
			Input.EndFrame();
			if (FrameEnded != null)
				FrameEnded();
		}

		/// <summary>Ends the app the way the engine does on quit: OnApplicationQuit, then every object is destroyed.</summary>
		public static void Shutdown()
		{
			foreach (GameObject go in sObjects.ToArray())
				foreach (Component c in go.Components)
					if (c is MonoBehaviour)
						Invoke((MonoBehaviour)c, "OnApplicationQuit");
			foreach (GameObject go in RootObjects())
				go.DestroyNow();
			sPendingDestroy.Clear();
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)sClock.Elapsed.TotalSeconds; } }
		public static float unscaledTime { get { return time; } }
		public static float timeSinceLevelLoad { get { return time; } }

		static readonly System.Diagnostics.Stopwatch sClock = System.Diagnostics.Stopwatch.StartNew();

		internal static void Advance(float dt)
		{
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		/// <summary>Every log line also goes here; a host or test may listen.</summary>
		public static event Action<LogType, string> LogWritten;

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (LogWritten != null)
				LogWritten(type, text);
			Application.RaiseLogMessage(text, type);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
	}

	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android, WindowsEditor, OSXEditor }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get { return "1.0"; } }
		public static int targetFrameRate { get; set; }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		/// <summary>Raised with each log line (no stack traces here).</summary>
		public static event LogCallback logMessageReceived;
		internal static void RaiseLogMessage(string text, LogType type) { if (logMessageReceived != null) logMessageReceived(text, string.Empty, type); }

		/// <summary>The setting TANGO_DATA_DIR, or a folder under the temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("TANGO_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Path.GetTempPath(), "tango-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The last URL opened: the host shows it, since there is no browser.</summary>
		public static string LastOpenedURL { get; private set; }

		public static void OpenURL(string url)
		{
			LastOpenedURL = url;
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineHost.QuitRequested = true;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		BackQuote = 96,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> sPressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();

		/// <summary>The host presses a key: GetKeyDown answers true during the next frame.</summary>
		public static void PressKey(KeyCode key) { sPressed.Add(key); }

		internal static void BeginFrame()
		{
			sDown.Clear();
			sDown.UnionWith(sPressed);
			sPressed.Clear();
		}

		internal static void EndFrame() { }

		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetKey(KeyCode key) { return sDown.Contains(key); }
	}
}
