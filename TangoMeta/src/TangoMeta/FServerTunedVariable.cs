using System;
using System.Collections.Generic;

namespace TangoMeta
{
	/// <summary>
	/// Class to hold Server Tuned Variable data
	/// </summary>
	public class FServerTunedVariable : IBinReadWrite
	{
		/// <summary>
		/// Version of this class
		/// </summary>
		public const uint cCurrentVersion = 0;

		/// <summary>
		/// Gets or sets the version number
		/// </summary>
		public uint Version { get; set; }

		/// <summary>
		/// Gets or sets the name of the variable
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the value to be tuned for
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Construct an empty <see cref="FServerTunedVariable" />.
		/// </summary>
		public FServerTunedVariable()
		{
		}

		/// <summary>
		/// Construct an <see cref="FServerTunedVariable" /> with a given name and value.
		/// </summary>
		/// <param name="_name">Name of the variable to be tuned</param>
		/// <param name="_value">Value of the variable to be tuned</param>
		public FServerTunedVariable(string _name, object _value)
		{
			Version = cCurrentVersion;
			Name = _name;
			Value = _value;
		}

		/// <summary>
		/// Checks to see if the <see cref="FServerTunedVariable" /> holds a given type.
		/// Returns <see cref="Boolean" /> and an out value of the given type, or returns a default
		/// value.
		/// </summary>
		/// <typeparam name="T">Type to get out of the replacement value</typeparam>
		/// <param name="value">Contains the value after the function returns</param>
		/// <param name="defaultValue">Gets copied to the value parameter if the function fails
		/// </param>
		/// <returns>TRUE on success, FALSE otherwise</returns>
		public bool GetValue<T>(out T value, T defaultValue = default(T))
		{
			Type tFirst = typeof(T);
			// Throws NullReferenceException when Value is null.
			Type tSecond = Value.GetType();
			if (tFirst == tSecond)
			{
				value = (T)Value;
				return true;
			}

			// Conversion failures such as a string that is not a number give defaultValue and
			// false instead of an exception.
			try
			{
				T temp = (T)Convert.ChangeType(Value, typeof(T));
				value = temp;
				return true;
			}
			catch
			{
				value = defaultValue;
				return false;
			}
		}

		/// <summary>
		/// Primary function to read the <see cref="FServerTunedVariable" /> contents
		/// from a packet.
		/// </summary>
		/// <param name="reader">Binary reader to read the packet</param>
		/// <returns>TRUE on success, FALSE otherwise</returns>
		public bool BinRead(FBinReader reader)
		{
			try
			{
				Version = reader.ReadUInt();

				// Newer versions are rejected before any field is read, so the reader stops right
				// after the version.
				if (Version > cCurrentVersion)
				{
					FCoreUtil.Warning("FServerTunedVariable packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
					return false;
				}

				Name = reader.ReadString();
				string strTypeName = reader.ReadString();

				// The type name is resolved with throwOnError true; a name that cannot be resolved
				// lands in the catch and returns false.
				Type type = Type.GetType(strTypeName, true);
				if (type == typeof(int))
					Value = reader.ReadInt();
				else if (type == typeof(short))
					Value = reader.ReadShort();
				else if (type == typeof(long))
					Value = reader.ReadLong();
				else if (type == typeof(float))
					Value = reader.ReadFloat();
				else if (type == typeof(double))
					Value = reader.ReadDouble();
				else if (type == typeof(bool))
					Value = reader.ReadBool();
				else if (type == typeof(string))
					Value = reader.ReadString();
				else if (type == typeof(List<float>))
					Value = reader.ReadFloatList(false);
				else if (type == typeof(List<double>))
					Value = reader.ReadDoubleList(false);
				else if (type == typeof(List<int>))
					Value = reader.ReadIntList(false);
				else if (type == typeof(List<short>))
					Value = reader.ReadShortList(false);
				else if (type == typeof(List<long>))
					Value = reader.ReadLongList(false);
				else if (type == typeof(List<bool>))
					Value = reader.ReadBoolList(false);
				else if (type == typeof(List<string>))
					Value = reader.ReadStringList(false);
				else
					return false;
			}
			catch
			{
				// Any read failure returns false, and the fields read before it may already have
				// changed.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Primary function to write the class data to a packet.
		/// </summary>
		/// <param name="writer">Binary writer to write to</param>
		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(Name);

			Type type = Value.GetType();
			// The FullName is written so that BinRead can resolve it with Type.GetType; the value
			// bytes follow.
			writer.Write(type.FullName);

			// Any type not listed writes its type name but no value, and BinRead then returns
			// false for it.
			if (type == typeof(int))
				writer.Write((int)Value);
			else if (type == typeof(short))
				writer.Write((short)Value);
			else if (type == typeof(long))
				writer.Write((long)Value);
			else if (type == typeof(float))
				writer.Write((float)Value);
			else if (type == typeof(double))
				writer.Write((double)Value);
			else if (type == typeof(bool))
				writer.Write((bool)Value);
			else if (type == typeof(string))
				writer.Write((string)Value);
			else if (type == typeof(List<float>))
				writer.Write((List<float>)Value);
			else if (type == typeof(List<double>))
				writer.Write((List<double>)Value);
			else if (type == typeof(List<int>))
				writer.Write((List<int>)Value);
			else if (type == typeof(List<short>))
				writer.Write((List<short>)Value);
			else if (type == typeof(List<long>))
				writer.Write((List<long>)Value);
			else if (type == typeof(List<bool>))
				writer.Write((List<bool>)Value);
			else if (type == typeof(List<string>))
				writer.Write((List<string>)Value);
		}
	}
}
