using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

/// <summary>Logging and the small helpers shared by the rules and the client.</summary>
public static partial class FCoreUtil
{
	static string Format(string format, object[] args)
	{
		return args == null || args.Length == 0 ? format : string.Format(format, args);
	}

	public static void Log(string format, params object[] args) { UnityEngine.Debug.Log(Format(format, args)); }
	public static void Warning(string format, params object[] args) { UnityEngine.Debug.LogWarning(Format(format, args)); }
	public static void Error(string format, params object[] args) { UnityEngine.Debug.LogError(Format(format, args)); }

	/// <summary>True for a string with some text.</summary>
	public static bool Valid(this string text) { return !string.IsNullOrEmpty(text); }

	public static void Swap<T>(ref T a, ref T b)
	{
		T t = a;
		a = b;
		b = t;
	}

	/// <summary>The first item, or the default when there is none.</summary>
	public static T First<T>(IEnumerable<T> items)
	{
		if (items != null)
			foreach (T item in items)
				return item;
		return default(T);
	}

	public static string EscapeXML(string text) { return text == null ? null : SecurityElement.Escape(text); }

	public static string UnEscapeXML(string text)
	{
		if (text == null)
			return null;
		return text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
	}

	public static FileInfo[] GetFilesSortedByDateDescending(string path, string searchPattern)
	{
		if (!Directory.Exists(path))
			return new FileInfo[0];
		FileInfo[] files = new DirectoryInfo(path).GetFiles(searchPattern);
		Array.Sort(files, (a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));
		return files;
	}

	public static byte[] SHA1Hash(string text)
	{
		using (SHA1 sha = SHA1.Create())
			return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
	}

	/// <summary>The int at index, or the bytes left padded with zeros when fewer than four remain.</summary>
	public static int ToInt32(byte[] bytes, int index)
	{
		byte[] four = new byte[4];
		Array.Copy(bytes, index, four, 0, Math.Min(4, bytes.Length - index));
		return BitConverter.ToInt32(four, 0);
	}
}

// Files name these namespaces in a using; the classes they held in the larger program are not part of this one.
namespace BXPCoreUtil
{
}

namespace TangoMeta.CoreGlue
{
}
