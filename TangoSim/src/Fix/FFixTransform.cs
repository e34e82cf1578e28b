/// <summary>A fixed-point position, rotation and scale, with its matrix.</summary>
public struct FFixTransform
{
	public FixVector3 Position;
	public FixQuaternion Rotation;
	public FixVector3 Scale;

	public FFixTransform(FixVector3 position, FixQuaternion rotation, FixVector3 scale) { Position = position; Rotation = rotation; Scale = scale; }

	/// <summary>Local to world.</summary>
	public FixMatrix4x4 Matrix { get { return FixMatrix4x4.TRS(Position, Rotation, Scale); } }

	/// <summary>
	/// Writes the position, then the quaternion's x, y, z and w one by one, then the scale;
	/// CreateFromBinReader must read in exactly this order.
	/// </summary>
	public void BinWrite(FBinWriter writer)
	{
		writer.Write(Position);
		writer.Write(Rotation.x); writer.Write(Rotation.y); writer.Write(Rotation.z); writer.Write(Rotation.w);
		writer.Write(Scale);
	}

	public static FFixTransform CreateFromBinReader(FBinReader reader)
	{
		FixVector3 position = reader.ReadFixVector3();
		// C# evaluates arguments left to right, so the four reads take x, y, z and w in the order
		// BinWrite wrote them, and the scale is read last.
		FixQuaternion rotation = new FixQuaternion(reader.ReadFix64(), reader.ReadFix64(), reader.ReadFix64(), reader.ReadFix64());
		return new FFixTransform(position, rotation, reader.ReadFixVector3());
	}
}
