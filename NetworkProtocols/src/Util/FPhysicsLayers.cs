/// <summary>The engine layers the game puts objects on.</summary>
public static partial class FPhysicsLayers
{
	public enum Layers { Default = 0, Ground = 8 }

	public static int GetLayerMask(Layers layer) { return 1 << (int)layer; }
}
