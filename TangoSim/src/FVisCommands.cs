using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>An instruction from the sim to the visualizer, played in queue order.</summary>
	public class FVisCommand
	{
		public FVisCommand() { WaitID = FSimID.Invalid; }

		/// <summary>The sub-step depth the command was queued at.</summary>
		public int SubStep { get; set; }
		/// <summary>The command starts when the thing named WaitID reaches WaitTag.</summary>
		public FSimID WaitID { get; private set; }
		public string WaitTag { get; private set; }

		public void SetWaitData(FSimID waitID, string waitTag)
		{
			WaitID = waitID;
			WaitTag = waitTag;
		}
	}

	/// <summary>A unit plays its animations at its targets; damage of -100000 marks a fatal hit.</summary>
	public class FVisCommandAnimation : FVisCommand
	{
		public readonly int UnitID;
		public readonly string EffectName, GearName, SpellName;
		public readonly List<string> Animations;
		public readonly List<int> TargetIDs = new List<int>();
		public readonly List<FPoint2> TargetPositions;
		public readonly List<int> TargetDamage, TargetHeal;
		public readonly bool TookRevenge, WasCrit, DidSmash;

		public FVisCommandAnimation(FSimUnit unit, string effectName, List<string> animations, string gearName, string spellName, List<FSimUnit> targets,
			List<FPoint2> targetPositions, List<int> targetDamage, List<int> targetHeal, bool tookRevenge, bool wasCrit, bool didSmash)
		{
			UnitID = unit.ID;
			EffectName = effectName;
			Animations = animations;
			GearName = gearName;
			SpellName = spellName;
			targets.ForEach(t => TargetIDs.Add(t.ID));
			TargetPositions = targetPositions;
			TargetDamage = targetDamage;
			TargetHeal = targetHeal;
			TookRevenge = tookRevenge;
			WasCrit = wasCrit;
			DidSmash = didSmash;
		}
	}

	/// <summary>The camera moves in on a killing blow.</summary>
	public class FVisCommandKillCamIn : FVisCommand
	{
		public readonly int AttackerID, TargetID;

		public FVisCommandKillCamIn(int attackerID, int targetID) { AttackerID = attackerID; TargetID = targetID; }
	}

	/// <summary>The camera goes back after a kill cam.</summary>
	public class FVisCommandKillCamOut : FVisCommand
	{
		public readonly int AttackerID, TargetID;

		public FVisCommandKillCamOut(int attackerID, int targetID) { AttackerID = attackerID; TargetID = targetID; }
	}

	/// <summary>A unit changes sides.</summary>
	public class FVisCommandConvertUnit : FVisCommand
	{
		public readonly int UnitID, FromPlayerID, ToPlayerID;

		public FVisCommandConvertUnit(FSimUnit unit, int fromPlayerID, int toPlayerID) { UnitID = unit.ID; FromPlayerID = fromPlayerID; ToPlayerID = toPlayerID; }
	}
}
