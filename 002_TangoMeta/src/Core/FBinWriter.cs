using System.IO;

/// <summary>Writes values in the project's binary form to memory.</summary>
public partial class FBinWriter
{
	readonly MemoryStream mStream = new MemoryStream();
	readonly BinaryWriter mWriter;

	public FBinWriter() { mWriter = new BinaryWriter(mStream); }

	public void Write(bool value) { mWriter.Write(value); }
	public void Write(int value) { mWriter.Write(value); }
	public void Write(long value) { mWriter.Write(value); }
	public void Write(string value) { mWriter.Write(value); }
}
