public static partial class FPhysicsLayers
{
	/// <summary>The engine layer the UI's objects are on.</summary>
	public const int UIIndex = 5;
}
