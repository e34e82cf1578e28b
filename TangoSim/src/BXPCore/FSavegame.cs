using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace BXPCore
{
	/// <summary>The save format version of a class; a class that changes what it saves raises it.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class SaveVersionAttribute : Attribute
	{
		public SaveVersionAttribute(int version) { Version = version; }

		public int Version { get; private set; }

		/// <summary>Every versioned class of the sim with its current version.</summary>
		internal static IEnumerable<KeyValuePair<string, int>> All()
		{
			foreach (Type type in typeof(SaveVersionAttribute).Assembly.GetTypes())
			{
				SaveVersionAttribute attribute = type.GetCustomAttribute<SaveVersionAttribute>(false);
				if (attribute != null)
					yield return new KeyValuePair<string, int>(type.FullName, attribute.Version);
			}
		}
	}

	/// <summary>
	/// Writes a savegame: first the table of class versions it was written with, then the values the
	/// classes save, in order.
	/// </summary>
	public class FSavegameWriter
	{
		readonly BinaryWriter mWriter;

		public FSavegameWriter(Stream stream)
		{
			mWriter = new BinaryWriter(stream, Encoding.UTF8, true);
			List<KeyValuePair<string, int>> versions = new List<KeyValuePair<string, int>>(SaveVersionAttribute.All());
			mWriter.Write(versions.Count);
			foreach (KeyValuePair<string, int> entry in versions)
			{
				mWriter.Write(entry.Key);
				mWriter.Write(entry.Value);
			}
		}

		public void Write(string value) { mWriter.Write(value); }
		public void Write(bool value) { mWriter.Write(value); }
	}

	/// <summary>Reads a savegame written by FSavegameWriter, possibly by an older build.</summary>
	public class FSavegameReader
	{
		readonly BinaryReader mReader;
		readonly Dictionary<string, int> mVersions = new Dictionary<string, int>();

		public FSavegameReader(Stream stream)
		{
			mReader = new BinaryReader(stream, Encoding.UTF8, true);
			for (int count = mReader.ReadInt32(); count > 0; count--)
				mVersions[mReader.ReadString()] = mReader.ReadInt32();
		}

		/// <summary>The version the save was written with; 0 for a class the save does not list.</summary>
		public int GetVersion(Type type)
		{
			int version;
			return mVersions.TryGetValue(type.FullName, out version) ? version : 0;
		}

		public string ReadString() { return mReader.ReadString(); }
		public bool ReadBool() { return mReader.ReadBoolean(); }
		public int ReadInt() { return mReader.ReadInt32(); }
		public Fix64 ReadFix64() { return Fix64.FromRaw(mReader.ReadInt64()); }
	}
}
