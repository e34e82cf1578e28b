namespace TangoRules
{
	/// <summary>The kinds of award the bookkeeping tells apart; a mission award is not recorded.</summary>
	public enum HardAwardTypes { HAT_MISSION }

	/// <summary>Something a command awards, recorded against its award source.</summary>
	public interface IAwardable
	{
		HardAwardTypes GetHardAwardType();
	}
}
