using System;
using System.IO;
using System.Text;

/// <summary>Reads values written by FBinWriter.</summary>
public class FBinReader : IDisposable
{
	readonly BinaryReader mReader;

	public FBinReader(byte[] data) { mReader = new BinaryReader(new MemoryStream(data), Encoding.UTF8); }

	public int ReadInt() { return mReader.ReadInt32(); }
	public long ReadLong() { return mReader.ReadInt64(); }
	public bool ReadBool() { return mReader.ReadBoolean(); }
	public string ReadString() { return mReader.ReadString(); }

	/// <summary>False when the next section is not the named one or is newer than this build reads.</summary>
	public bool ReadTag(string tag, out int version, int maxVersion)
	{
		string found = ReadString();
		version = ReadInt();
		return found == tag && version <= maxVersion;
	}

	public void Dispose() { mReader.Dispose(); }
}
