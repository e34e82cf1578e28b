/*
 * Base class for effects that react to damage. Each live instance adds itself to a static set on
 * Start and removes itself on OnDestroy. BroadcastDamage passes every hit to each registered
 * instance, which fires DoDamageEffect only when the hit passes its amount and tag filters.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class FFXOnDamage : MonoBehaviour
{
	public enum TagModes { Any, All }
	
	public TagModes TagMode;
	public List<string> Tags;
	public int DamageThreshold;
	
	public virtual void Start()
	{
		sInstances.Add(this);
	}
	
	public virtual void OnDestroy()
	{
		sInstances.Remove(this);
	}
	
	public virtual void ProcessDamage(FVisUnit visUnit, int damageAmount)
	{
		// Amounts equal to the threshold pass; only smaller ones are ignored.
		if (damageAmount < DamageThreshold) { return; }
		if (TagMode == TagModes.Any && !visUnit.HasAnyTag(Tags)) { return; }
		if (TagMode == TagModes.All && !visUnit.HasAllTags(Tags)) { return; }
		DoDamageEffect();
	}
	
	public virtual void DoDamageEffect()
	{
	}
	
	protected static HashSet<FFXOnDamage> sInstances = new HashSet<FFXOnDamage>();
	
	public static void BroadcastDamage(FVisUnit visUnit, int damageAmount)
	{
		foreach (FFXOnDamage effect in sInstances)
		{
			effect.ProcessDamage(visUnit, damageAmount);
		}
	}
}
