using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>A named list of effects that a unit or a gear casts.</summary>
	public class FSimSpell
	{
		public enum OwnerTypes { Unit, Gear }
		public enum CastModes { Unit, EmptyTile }

		public FSimSpell(string name)
		{
			Name = name;
			OwnerName = "";
			TargetReqs = new List<FSimSpellTargetReq>();
			Effects = new List<FSimEffect>();
		}

		public string Name { get; private set; }
		public OwnerTypes OwnerType { get; set; }
		/// <summary>The name of the proto unit or proto gear that owns the spell.</summary>
		public string OwnerName { get; set; }
		public List<FSimSpellTargetReq> TargetReqs { get; private set; }
		public List<FSimEffect> Effects { get; private set; }
		public IClientInfo ClientInfo { get; set; }

		public void AddEffect(FSimEffect effect)
		{
			effect.Spell = this;
			Effects.Add(effect);
		}

		/// <summary>Applies each effect: to the caster where the effect works on a unit, else to the world.</summary>
		public void Invoke(FSimUnit caster, FSimTargetData parms)
		{
			foreach (FSimEffect effect in Effects)
				if (!effect.ApplyUnit(caster, new FSimEffectInstance(), parms))
					effect.ApplyWorld(caster.SimWorld, parms);
		}
	}

	/// <summary>What a target must be for the spell: all of its tags (see FSimUnit.IsTags).</summary>
	public class FSimSpellTargetReq
	{
		public FSimSpellTargetReq(params string[] targetTags) { TargetTags = new List<string>(targetTags); }

		public List<string> TargetTags { get; private set; }
	}

	/// <summary>A cast held back while a hit resolves; Invoke casts it.</summary>
	public class FDelayedSpellInvoke
	{
		readonly FSimUnit mCaster;
		readonly FSimID mSourceID, mSecondarySourceID, mTargetID;
		readonly FSimSpell mSpell;
		readonly bool mRevenge;

		public FDelayedSpellInvoke(FSimUnit caster, FSimID sourceID, FSimID secondarySourceID, FSimID targetID, FSimSpell spell, bool revenge)
		{
			mCaster = caster;
			mSourceID = sourceID;
			mSecondarySourceID = secondarySourceID;
			mTargetID = targetID;
			mSpell = spell;
			mRevenge = revenge;
		}

		public void Invoke() { mCaster.DoSpell(mSourceID, mSecondarySourceID, mTargetID, mSpell, mRevenge, false, false); }
	}
}
