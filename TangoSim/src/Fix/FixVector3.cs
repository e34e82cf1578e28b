/*
 * Groups three Fix64 values and builds every vector operation component by component on Fix64
 * arithmetic. As a result, products saturate and sums follow Fix64's raw addition. Parse reads the
 * comma form that ToString writes and hands each number to Fix64.Parse.
 */
using System;

/// <summary>A vector of three fixed-point numbers.</summary>
public struct FixVector3 : IEquatable<FixVector3>
{
	public Fix64 x;
	public Fix64 y;
	public Fix64 z;

	public FixVector3(Fix64 x, Fix64 y, Fix64 z) { this.x = x; this.y = y; this.z = z; }

	public static FixVector3 zero { get { return new FixVector3(Fix64.Zero, Fix64.Zero, Fix64.Zero); } }
	public static FixVector3 one { get { return new FixVector3(Fix64.One, Fix64.One, Fix64.One); } }

	/// <summary>
	/// Any index other than 0 or 1 reads z, so 2, 5 and -1 all give z.
	/// </summary>
	public Fix64 this[int axis] { get { return axis == 0 ? x : (axis == 1 ? y : z); } }

	/// <summary>Parses three numbers separated by commas, e.g. "0,90,0".</summary>
	public static FixVector3 Parse(string text)
	{
		// Input such as "1,2" or "1,2,3,4" throws FormatException; spaces around each number are
		// accepted because Fix64.Parse trims them.
		string[] parts = text.Split(',');
		if (parts.Length != 3)
			throw new FormatException("FixVector3 needs three values: " + text);
		return new FixVector3(Fix64.Parse(parts[0]), Fix64.Parse(parts[1]), Fix64.Parse(parts[2]));
	}

	public static Fix64 Dot(FixVector3 a, FixVector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
	/// <summary>
	/// Right-handed cross product: (1,0,0) x (0,1,0) gives (0,0,1).
	/// </summary>
	public static FixVector3 Cross(FixVector3 a, FixVector3 b) { return new FixVector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
	public static FixVector3 Min(FixVector3 a, FixVector3 b) { return new FixVector3(Fix64.Min(a.x, b.x), Fix64.Min(a.y, b.y), Fix64.Min(a.z, b.z)); }
	public static FixVector3 Max(FixVector3 a, FixVector3 b) { return new FixVector3(Fix64.Max(a.x, b.x), Fix64.Max(a.y, b.y), Fix64.Max(a.z, b.z)); }
	public static FixVector3 Scale(FixVector3 a, FixVector3 b) { return new FixVector3(a.x * b.x, a.y * b.y, a.z * b.z); }

	public static FixVector3 operator +(FixVector3 a, FixVector3 b) { return new FixVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static FixVector3 operator -(FixVector3 a, FixVector3 b) { return new FixVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static FixVector3 operator -(FixVector3 a) { return new FixVector3(-a.x, -a.y, -a.z); }
	/// <summary>
	/// Only the vector-times-scalar order is defined.
	/// </summary>
	public static FixVector3 operator *(FixVector3 a, Fix64 d) { return new FixVector3(a.x * d, a.y * d, a.z * d); }
	public static bool operator ==(FixVector3 a, FixVector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=(FixVector3 a, FixVector3 b) { return !(a == b); }

	public bool Equals(FixVector3 other) { return this == other; }
	public override bool Equals(object obj) { return obj is FixVector3 && this == (FixVector3)obj; }
	/// <summary>
	/// Mixes the raw-value hashes with shifts; equal vectors always share a hash because equality
	/// compares the same raw values.
	/// </summary>
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
	/// <summary>
	/// Writes the comma form that Parse reads, with each number in the invariant culture.
	/// </summary>
	public override string ToString() { return x + "," + y + "," + z; }
}
