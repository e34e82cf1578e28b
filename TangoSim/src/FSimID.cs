using System;

namespace TangoSim
{
	/// <summary>Names a thing in the sim: a unit (or gear) by its ID, a tile by its index, or a player.</summary>
	public struct FSimID : IEquatable<FSimID>
	{
		public enum IDTypes { Invalid, Unit, Gear, Tile, Player }

		public static readonly FSimID Invalid = new FSimID(IDTypes.Invalid, 0);

		public FSimID(IDTypes idType, int id) { IDType = idType; ID = id; }

		public IDTypes IDType { get; private set; }
		public int ID { get; private set; }

		public static bool operator ==(FSimID a, FSimID b) { return a.IDType == b.IDType && a.ID == b.ID; }
		public static bool operator !=(FSimID a, FSimID b) { return !(a == b); }
		public bool Equals(FSimID other) { return this == other; }
		public override bool Equals(object obj) { return obj is FSimID && this == (FSimID)obj; }
		public override int GetHashCode() { return ((int)IDType << 24) ^ ID; }
		public override string ToString() { return IDType + ":" + ID; }
	}

	/// <summary>A tile on the board: x across, z up.</summary>
	public struct FPoint2
	{
		public int x;
		public int z;

		public FPoint2(int x, int z) { this.x = x; this.z = z; }

		public override string ToString() { return "(" + x + "," + z + ")"; }
	}
}
