using System;

/// <summary>
/// A seeded random source. The same seed always gives the same sequence, so a seed stored with a
/// command or a pack reproduces its rolls; Generic is the shared unseeded source.
/// </summary>
public class FRandom
{
	static FRandom sGeneric;

	readonly Random mRandom;

	public FRandom() { mRandom = new Random(); }

	public FRandom(int seed) { mRandom = new Random(seed); }

	public static FRandom Generic
	{
		get
		{
			if (sGeneric == null)
				sGeneric = new FRandom();
			return sGeneric;
		}
	}

	/// <summary>A non-negative int.</summary>
	public int NextInt() { return mRandom.Next(); }

	/// <summary>min inclusive, max exclusive.</summary>
	public int RangeIntExclusive(int min, int max) { return max <= min ? min : mRandom.Next(min, max); }

	/// <summary>min and max inclusive.</summary>
	public int RangeInt(int min, int max) { return max <= min ? min : mRandom.Next(min, max + 1); }

	/// <summary>min and max inclusive.</summary>
	public uint RangeUInt(uint min, uint max) { return max <= min ? min : (uint)(min + (ulong)(mRandom.NextDouble() * ((ulong)max - min + 1))); }

	public float RangeFloat(float min, float max) { return min + (float)mRandom.NextDouble() * (max - min); }

	public bool RandBool() { return mRandom.Next(2) == 0; }
}
