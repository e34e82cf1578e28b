/// <summary>Marks the first-time tutorial done. Like FEffectUnlockLevel, this client applies nothing and reports false.</summary>
public class FEffectFTUEDone : FEffect
{
	public override bool Apply()
	{
		return false;
	}
}
