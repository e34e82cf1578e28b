using System;
using System.IO;
using System.Text;

/// <summary>Writes values in the project's little-endian binary form to a memory stream.</summary>
public class FBinWriter : IDisposable
{
	readonly BinaryWriter mWriter;

	public FBinWriter()
	{
		Stream = new MemoryStream();
		mWriter = new BinaryWriter(Stream, Encoding.UTF8, true);
	}

	public Stream Stream { get; private set; }

	public void Write(int value) { mWriter.Write(value); }
	public void Write(long value) { mWriter.Write(value); }
	public void Write(bool value) { mWriter.Write(value); }
	public void Write(string value) { mWriter.Write(value); }

	/// <summary>A named section header: the tag then its version, checked by FBinReader.ReadTag.</summary>
	public void WriteTag(string tag, int version)
	{
		Write(tag);
		Write(version);
	}

	public void Dispose() { mWriter.Dispose(); }
}
