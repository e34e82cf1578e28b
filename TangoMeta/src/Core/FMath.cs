/// <summary>Float helpers the rules share with the client.</summary>
public static class FMath
{
	public static float Clamp01(float value) { return value < 0f ? 0f : (value > 1f ? 1f : value); }
}
