using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>An object that writes itself to, and reads itself back from, the binary wire and save format.</summary>
public interface IBinReadWrite
{
	bool BinRead(FBinReader reader);
	void BinWrite(FBinWriter writer);
}

/// <summary>
/// Writes the little-endian binary format FBinReader reads. A string is an int length (-1 for null) and
/// UTF-8 bytes; a list or dictionary is an int count (-1 for null) and its items; an object written as
/// nullable has a bool presence flag first.
/// </summary>
public class FBinWriter : IDisposable
{
	readonly MemoryStream mStream = new MemoryStream();
	readonly BinaryWriter mWriter;

	public FBinWriter() { mWriter = new BinaryWriter(mStream); }

	public byte[] ToArray() { mWriter.Flush(); return mStream.ToArray(); }

	/// <summary>The memory written so far.</summary>
	public Stream Stream { get { mWriter.Flush(); return mStream; } }

	public void Dispose() { mWriter.Dispose(); }

	/// <summary>A section header: the tag, then its version, checked by FBinReader.ReadTag.</summary>
	public void WriteTag(string tag, int version)
	{
		Write(tag);
		Write(version);
	}

	public static byte[] SerializeToBytes(IBinReadWrite value)
	{
		FBinWriter writer = new FBinWriter();
		value.BinWrite(writer);
		return writer.ToArray();
	}

	public static string SerializeToBase64(IBinReadWrite value) { return Convert.ToBase64String(SerializeToBytes(value)); }

	public void Write(bool value) { mWriter.Write(value); }
	public void Write(short value) { mWriter.Write(value); }
	public void Write(ushort value) { mWriter.Write(value); }
	public void Write(int value) { mWriter.Write(value); }
	public void Write(uint value) { mWriter.Write(value); }
	public void Write(long value) { mWriter.Write(value); }
	public void Write(ulong value) { mWriter.Write(value); }
	public void Write(float value) { mWriter.Write(value); }
	public void Write(double value) { mWriter.Write(value); }
	public void Write(decimal value) { mWriter.Write(value); }
	public void Write(DateTime value) { mWriter.Write(value.ToBinary()); }
	public void Write(Guid value) { mWriter.Write(value.ToByteArray()); }

	public void Write(string value)
	{
		if (value == null)
		{
			mWriter.Write(-1);
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		mWriter.Write(bytes.Length);
		mWriter.Write(bytes);
	}

	public void WriteNullableString(string value) { Write(value); }

	/// <summary>With nullable, a presence flag comes first and the object may be null.</summary>
	public void Write(IBinReadWrite value, bool nullable = false)
	{
		if (nullable)
		{
			Write(value != null);
			if (value == null)
				return;
		}
		value.BinWrite(this);
	}

	public void Write<T>(List<T> list)
	{
		Write(list == null ? -1 : list.Count);
		if (list != null)
			foreach (T item in list)
				WriteValue(item, typeof(T));
	}

	public void Write<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
	{
		Write(dictionary == null ? -1 : dictionary.Count);
		if (dictionary != null)
			foreach (KeyValuePair<TKey, TValue> pair in dictionary)
			{
				WriteValue(pair.Key, typeof(TKey));
				WriteValue(pair.Value, typeof(TValue));
			}
	}

	public void WriteStringBinaryObjectDictionary<T>(Dictionary<string, T> dictionary) where T : IBinReadWrite
	{
		Write(dictionary.Count);
		foreach (KeyValuePair<string, T> pair in dictionary)
		{
			Write(pair.Key);
			pair.Value.BinWrite(this);
		}
	}

	public void WriteBinaryObjectList<T>(List<T> list) where T : IBinReadWrite
	{
		Write(list.Count);
		foreach (T item in list)
			item.BinWrite(this);
	}

	/// <summary>Writes a value of a type known only at run time; FBinReader.ReadValue reads it back.</summary>
	public void WriteValue(object value, Type type)
	{
		if (type.IsEnum)
			Write(Convert.ToUInt64(value));
		else if (type == typeof(bool)) Write((bool)value);
		else if (type == typeof(short)) Write((short)value);
		else if (type == typeof(ushort)) Write((ushort)value);
		else if (type == typeof(int)) Write((int)value);
		else if (type == typeof(uint)) Write((uint)value);
		else if (type == typeof(long)) Write((long)value);
		else if (type == typeof(ulong)) Write((ulong)value);
		else if (type == typeof(float)) Write((float)value);
		else if (type == typeof(double)) Write((double)value);
		else if (type == typeof(decimal)) Write((decimal)value);
		else if (type == typeof(DateTime)) Write((DateTime)value);
		else if (type == typeof(Guid)) Write((Guid)value);
		else if (type == typeof(string)) Write((string)value);
		else if (type == typeof(List<int>)) Write((List<int>)value);
		else if (typeof(IBinReadWrite).IsAssignableFrom(type)) Write((IBinReadWrite)value, true);
		else
			throw new NotSupportedException("FBinWriter cannot write a " + type.Name);
	}
}
