/*
 * Reads values back from a byte array: primitives come through BinaryReader, strings as an int
 * length plus UTF-8 bytes, and lists and dictionaries as an int count plus their items. ReadValue
 * picks a reader by type. Lists, dictionaries and FMetaChange fields all go through it, while
 * IBinReadWrite objects read their own fields through this same reader. Every read advances one
 * shared stream, so values must be read in exactly the order they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>Reads the binary format FBinWriter writes; a read past the end throws EndOfStreamException.</summary>
public class FBinReader : IDisposable
{
	readonly BinaryReader mReader;

	/// <summary>
	/// The stream position carries over between calls; Dispose closes the reader and with it the
	/// stream.
	/// </summary>
	public FBinReader(byte[] data) { mReader = new BinaryReader(new MemoryStream(data)); }

	public void Dispose() { mReader.Dispose(); }

	/// <summary>False when the next section is not the named one or is newer than maxVersion.</summary>
	public bool ReadTag(string tag, out int version, int maxVersion)
	{
		string found = ReadString();
		// Both parts are read even when the tag does not match, so a false result still leaves the
		// stream past the tag.
		version = ReadInt();
		return found == tag && version <= maxVersion;
	}

	/// <summary>A new object read from the data, or the default when its BinRead fails.</summary>
	public static T Deserialize<T>(byte[] data) where T : IBinReadWrite, new()
	{
		T value = new T();
		// When BinRead returns false this gives default(T), which is null for a class;
		// ReadBinaryObject throws in the same case.
		return value.BinRead(new FBinReader(data)) ? value : default(T);
	}

	public bool ReadBool() { return mReader.ReadBoolean(); }
	public short ReadShort() { return mReader.ReadInt16(); }
	public ushort ReadUshort() { return mReader.ReadUInt16(); }
	public int ReadInt() { return mReader.ReadInt32(); }
	public uint ReadUInt() { return mReader.ReadUInt32(); }
	public long ReadLong() { return mReader.ReadInt64(); }
	public ulong ReadUlong() { return mReader.ReadUInt64(); }
	public float ReadFloat() { return mReader.ReadSingle(); }
	public double ReadDouble() { return mReader.ReadDouble(); }
	public decimal ReadDecimal() { return mReader.ReadDecimal(); }
	/// <summary>
	/// FromBinary undoes DateTime.ToBinary, which keeps the Kind alongside the ticks.
	/// </summary>
	public DateTime ReadDateTime() { return DateTime.FromBinary(mReader.ReadInt64()); }
	public Guid ReadGuid() { return new Guid(mReader.ReadBytes(16)); }

	public string ReadString()
	{
		int length = mReader.ReadInt32();
		// Any negative length, such as -1, reads as null.
		if (length < 0)
			return null;
		byte[] bytes = mReader.ReadBytes(length);
		// ReadBytes returns fewer bytes near the end of the stream rather than throwing, so a
		// length of 10 with 4 bytes left is caught here.
		if (bytes.Length < length)
			throw new EndOfStreamException();
		return Encoding.UTF8.GetString(bytes);
	}

	public string ReadNullableString() { return ReadString(); }

	/// <summary>The enum whose int value was written, or the fallback when no member has that value.</summary>
	public T ReadUnremappedEnumFromInt<T>(T fallback) where T : struct
	{
		int value = ReadInt();
		// This reads a 4-byte int, unlike ReadValue's 8-byte enums; a value no member has, e.g. 99
		// for an enum of 0 to 3, gives the fallback.
		return Enum.IsDefined(typeof(T), value) ? (T)Enum.ToObject(typeof(T), value) : fallback;
	}

	/// <summary>With nullable, a presence flag comes first and null may come back.</summary>
	public T ReadBinaryObject<T>(bool nullable) where T : IBinReadWrite, new()
	{
		return (T)ReadBinaryObject(typeof(T), nullable);
	}

	object ReadBinaryObject(Type type, bool nullable)
	{
		// The presence flag is read only when nullable is set; false means null, and nothing more
		// is read for the object.
		if (nullable && !ReadBool())
			return null;
		// The true argument lets a non-public parameterless constructor be used.
		IBinReadWrite value = (IBinReadWrite)Activator.CreateInstance(type, true);
		if (!value.BinRead(this))
			throw new InvalidDataException("FBinReader could not read a " + type.Name);
		return value;
	}

	/// <summary>A written null list reads as null when nullable, else as an empty list.</summary>
	public List<T> ReadList<T>(bool nullable)
	{
		int count = ReadInt();
		// With nullable false, a count of -1 gives an empty list, so callers never get null.
		if (count < 0)
			return nullable ? null : new List<T>();
		List<T> list = new List<T>(count);
		for (int i = 0; i < count; ++i)
			list.Add((T)ReadValue(typeof(T)));
		return list;
	}

	public List<float> ReadFloatList(bool nullable) { return ReadList<float>(nullable); }
	public List<double> ReadDoubleList(bool nullable) { return ReadList<double>(nullable); }
	public List<int> ReadIntList(bool nullable) { return ReadList<int>(nullable); }
	public List<short> ReadShortList(bool nullable) { return ReadList<short>(nullable); }
	public List<long> ReadLongList(bool nullable) { return ReadList<long>(nullable); }
	public List<bool> ReadBoolList(bool nullable) { return ReadList<bool>(nullable); }
	public List<string> ReadStringList(bool nullable) { return ReadList<string>(nullable); }

	public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
	{
		Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
		// A negative count reads no pairs and gives an empty dictionary; a repeated key keeps the
		// later value.
		int count = ReadInt();
		for (int i = 0; i < count; ++i)
		{
			TKey key = (TKey)ReadValue(typeof(TKey));
			dictionary[key] = (TValue)ReadValue(typeof(TValue));
		}
		return dictionary;
	}

	public Dictionary<string, T> ReadStringBinaryObjectDictionary<T>() where T : IBinReadWrite, new()
	{
		Dictionary<string, T> dictionary = new Dictionary<string, T>();
		int count = ReadInt();
		for (int i = 0; i < count; ++i)
		{
			// A negative length gives a null key here, which the Dictionary indexer rejects with
			// ArgumentNullException.
			string key = ReadString();
			dictionary[key] = ReadBinaryObject<T>(false);
		}
		return dictionary;
	}

	public List<T> ReadBinaryObjectList<T>() where T : IBinReadWrite, new()
	{
		// There is no null marker here: a negative count makes the List constructor throw
		// ArgumentOutOfRangeException, and items carry no presence flags.
		int count = ReadInt();
		List<T> list = new List<T>(count);
		for (int i = 0; i < count; ++i)
			list.Add(ReadBinaryObject<T>(false));
		return list;
	}

	/// <summary>Reads a value FBinWriter.WriteValue wrote for the same type.</summary>
	public object ReadValue(Type type)
	{
		// Enums of any underlying type are read as 8 bytes through ulong and then converted.
		if (type.IsEnum) return Enum.ToObject(type, ReadUlong());
		if (type == typeof(bool)) return ReadBool();
		if (type == typeof(short)) return ReadShort();
		if (type == typeof(ushort)) return ReadUshort();
		if (type == typeof(int)) return ReadInt();
		if (type == typeof(uint)) return ReadUInt();
		if (type == typeof(long)) return ReadLong();
		if (type == typeof(ulong)) return ReadUlong();
		if (type == typeof(float)) return ReadFloat();
		if (type == typeof(double)) return ReadDouble();
		if (type == typeof(decimal)) return ReadDecimal();
		if (type == typeof(DateTime)) return ReadDateTime();
		if (type == typeof(Guid)) return ReadGuid();
		if (type == typeof(string)) return ReadString();
		// List<int> is the only list handled, and it and IBinReadWrite objects are read as
		// nullable, each with its own null marker.
		if (type == typeof(List<int>)) return ReadIntList(true);
		if (typeof(IBinReadWrite).IsAssignableFrom(type)) return ReadBinaryObject(type, true);
		throw new NotSupportedException("FBinReader cannot read a " + type.Name);
	}
}
