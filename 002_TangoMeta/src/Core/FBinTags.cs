using System;
using System.IO;

/// <summary>Named, versioned sections and disposal, for readers and writers used in a using block.</summary>
public partial class FBinWriter : IDisposable
{
	/// <summary>The memory written so far.</summary>
	public Stream Stream { get { mWriter.Flush(); return mStream; } }

	/// <summary>A section header: the tag, then its version, checked by FBinReader.ReadTag.</summary>
	public void WriteTag(string tag, int version)
	{
		Write(tag);
		Write(version);
	}

	public void Dispose() { mWriter.Dispose(); }
}

public partial class FBinReader : IDisposable
{
	/// <summary>False when the next section is not the named one or is newer than maxVersion.</summary>
	public bool ReadTag(string tag, out int version, int maxVersion)
	{
		string found = ReadString();
		version = ReadInt();
		return found == tag && version <= maxVersion;
	}

	public void Dispose() { mReader.Dispose(); }
}
