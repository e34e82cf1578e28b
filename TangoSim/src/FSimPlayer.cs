namespace TangoSim
{
	/// <summary>A side in the match. Each player is its own team.</summary>
	public partial class FSimPlayer
	{
		/// <summary>Joins the world; the ID is the player's index in it.</summary>
		public FSimPlayer(FSimWorld world, string name)
		{
			SimWorld = world;
			Name = name;
			ID = world.Players.Count;
			world.Players.Add(this);
		}

		public FSimWorld SimWorld { get; private set; }
		public string Name { get; private set; }
		public int ID { get; private set; }
		public int CrystalHitpoints { get; set; }

		public bool IsAlly(int playerID) { return playerID == ID; }
		public bool IsAlly(FSimPlayer player) { return player != null && player.ID == ID; }

		/// <summary>
		/// Puts a new unit of that type on the tile for this player; null for an unknown type or, with
		/// CastModes.EmptyTile, a tile that is taken.
		/// </summary>
		public FSimUnit SummonUnit(string unitType, FPoint2 position, FSimSpell.CastModes castMode, FSimID sourceID, FSimID secondarySourceID,
			bool fromCard, FSimID invokerID, string waitEvent)
		{
			FSimProtoUnit proto = FSimProtoUnitManager.GetProtoUnit(unitType);
			if (proto == null || (castMode == FSimSpell.CastModes.EmptyTile && SimWorld.GetUnitAt(position) != null))
				return null;
			FSimUnit unit = new FSimUnit(SimWorld, proto, this, position);
			SimWorld.Units.Add(unit);
			return unit;
		}
	}
}
