using System.IO;

/// <summary>Reads the binary form FBinWriter writes.</summary>
public partial class FBinReader
{
	readonly BinaryReader mReader;

	public FBinReader(byte[] data) { mReader = new BinaryReader(new MemoryStream(data)); }

	public bool ReadBool() { return mReader.ReadBoolean(); }
	public int ReadInt() { return mReader.ReadInt32(); }
	public long ReadLong() { return mReader.ReadInt64(); }
	public string ReadString() { return mReader.ReadString(); }
}
