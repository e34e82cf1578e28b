/// <summary>Binary reading and writing of the fixed-point values, as their raw bits.</summary>
public static class FFixBinaryExtensions
{
	public static void Write(this FBinWriter writer, Fix64 value) { writer.Write(value.RawValue); }
	public static void Write(this FBinWriter writer, FixVector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
	public static Fix64 ReadFix64(this FBinReader reader) { return Fix64.FromRaw(reader.ReadLong()); }
	public static FixVector3 ReadFixVector3(this FBinReader reader) { return new FixVector3(reader.ReadFix64(), reader.ReadFix64(), reader.ReadFix64()); }
}
