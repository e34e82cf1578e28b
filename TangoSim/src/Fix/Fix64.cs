/*
 * Represents numbers as raw longs scaled by 2^32, so every operation is plain integer work.
 * Addition and subtraction act on the raw values directly. Multiplication and division widen to
 * Int128, shift by 32 bits and clamp the result through Saturate. Comparisons, equality and
 * hashing all use the raw value. Conversions from int, long and float scale up by 2^32, while
 * Parse and ToString pass through decimal in the invariant culture.
 */
using System;
using System.Globalization;

/// <summary>
/// A deterministic signed fixed-point number: 32 integer and 32 fraction bits held in a long, so the
/// sim computes the same results on every machine.
/// </summary>
public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>
{
	const int cFractionBits = 32;
	/// <summary>
	/// The raw value of 1.0; one raw step is 2^-32, about 2.3e-10.
	/// </summary>
	const long cOneRaw = 1L << cFractionBits;

	public readonly long RawValue;

	Fix64(long rawValue) { RawValue = rawValue; }

	public static Fix64 FromRaw(long rawValue) { return new Fix64(rawValue); }

	public static readonly Fix64 Zero = new Fix64(0);
	public static readonly Fix64 One = new Fix64(cOneRaw);
	public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);

	public static Fix64 Abs(Fix64 value) { return value.RawValue < 0 ? -value : value; }
	public static Fix64 Min(Fix64 a, Fix64 b) { return a < b ? a : b; }
	public static Fix64 Max(Fix64 a, Fix64 b) { return a > b ? a : b; }
	/// <summary>
	/// Clearing the 32 fraction bits rounds toward negative infinity, negatives included, because
	/// of two's complement: -1.5 has raw -0x1_8000_0000, which masks to -0x2_0000_0000, that is -2.
	/// </summary>
	public static Fix64 Floor(Fix64 value) { return new Fix64(value.RawValue & ~(cOneRaw - 1)); }
	/// <summary>
	/// Ceiling(1.5) = -Floor(-1.5) = -(-2) = 2.
	/// </summary>
	public static Fix64 Ceiling(Fix64 value) { return -Floor(-value); }
	public static int FloorToInt(Fix64 value) { return (int)(Floor(value).RawValue >> cFractionBits); }
	public static int CeilToInt(Fix64 value) { return (int)(Ceiling(value).RawValue >> cFractionBits); }

	/// <summary>Parses a decimal number written in the invariant culture, e.g. "-1.25".</summary>
	public static Fix64 Parse(string text)
	{
		// decimal.Parse throws FormatException on text it can't read.
		decimal value = decimal.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		// Math.Round on a decimal rounds half to even, and the cast to long throws
		// OverflowException when the scaled value exceeds the long range.
		return new Fix64((long)Math.Round(value * cOneRaw));
	}

	/// <summary>
	/// Unlike * and /, these act on the raw longs directly and are not passed through Saturate.
	/// </summary>
	public static Fix64 operator +(Fix64 a, Fix64 b) { return new Fix64(a.RawValue + b.RawValue); }
	public static Fix64 operator -(Fix64 a, Fix64 b) { return new Fix64(a.RawValue - b.RawValue); }
	public static Fix64 operator -(Fix64 a) { return new Fix64(-a.RawValue); }
	/// <summary>
	/// The raw product carries 64 fraction bits, so shifting right by 32 restores the scale: 1.5
	/// times 2 gives 0x1_8000_0000 * 0x2_0000_0000 = 0x3_0000_0000_0000_0000, which shifts to
	/// 0x3_0000_0000, that is 3.
	/// </summary>
	public static Fix64 operator *(Fix64 a, Fix64 b) { return Saturate(((Int128)a.RawValue * b.RawValue) >> cFractionBits); }
	/// <summary>
	/// Shifting the dividend left by 32 first keeps the fraction bits in a quotient that truncates
	/// toward zero: 1 / 4 gives 2^64 / 2^34 = 2^30, that is 0.25. A zero divisor throws
	/// DivideByZeroException from the Int128 division.
	/// </summary>
	public static Fix64 operator /(Fix64 a, Fix64 b) { return Saturate(((Int128)a.RawValue << cFractionBits) / b.RawValue); }

	/// <summary>Results beyond the range stick at its ends instead of wrapping.</summary>
	static Fix64 Saturate(Int128 raw) { return new Fix64(raw > long.MaxValue ? long.MaxValue : (raw < long.MinValue ? long.MinValue : (long)raw)); }
	public static bool operator ==(Fix64 a, Fix64 b) { return a.RawValue == b.RawValue; }
	public static bool operator !=(Fix64 a, Fix64 b) { return a.RawValue != b.RawValue; }
	public static bool operator <(Fix64 a, Fix64 b) { return a.RawValue < b.RawValue; }
	public static bool operator >(Fix64 a, Fix64 b) { return a.RawValue > b.RawValue; }
	public static bool operator <=(Fix64 a, Fix64 b) { return a.RawValue <= b.RawValue; }
	public static bool operator >=(Fix64 a, Fix64 b) { return a.RawValue >= b.RawValue; }

	public static implicit operator Fix64(int value) { return new Fix64((long)value << cFractionBits); }
	public static explicit operator Fix64(long value) { return new Fix64(value << cFractionBits); }
	/// <summary>
	/// Scales in double and rounds half to even to the nearest raw step.
	/// </summary>
	public static explicit operator Fix64(float value) { return new Fix64((long)Math.Round((double)value * cOneRaw)); }
	public static explicit operator float(Fix64 value) { return (float)((double)value.RawValue / cOneRaw); }

	public bool Equals(Fix64 other) { return RawValue == other.RawValue; }
	public int CompareTo(Fix64 other) { return RawValue.CompareTo(other.RawValue); }
	public override bool Equals(object obj) { return obj is Fix64 && ((Fix64)obj).RawValue == RawValue; }
	public override int GetHashCode() { return RawValue.GetHashCode(); }
	public override string ToString() { return ((decimal)RawValue / cOneRaw).ToString(CultureInfo.InvariantCulture); }
}
