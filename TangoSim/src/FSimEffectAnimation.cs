/*
 * Defines three effects that act on sim units. The animation effect does the following in order:
 * it resolves one unit or tile target, adds chain targets, and applies damage, heal or
 * KO-conversion to each target while deferring KO and death spells. It then settles kill-cam,
 * knockback and revenge, runs the deferred spells, queues one animation visual command and runs KO
 * passives last. Its AI path reaches a similar outcome in one pass over FSimAIWorld. Each effect
 * keeps its fields in step across Init, LoadXml, DeepCopyData and save/load, and the bound-health
 * and convert effects clamp hitpoints and change a unit's owner.
 */
using System;
using System.Collections.Generic;

using BXPCore;
using TangoSim;

namespace TangoSim
{
//=============================================================================
//
//=============================================================================
[SaveVersion(5)]
public class FSimEffectAnimation : FSimEffect
{
    /// <summary>
    /// Required: LoadXml fails when this is empty. ApplyUnit puts it first in the animation list
    /// and may swap it or put a critical animation before it.
    /// </summary>
    public string AnimationName { get; protected set; }
    public string KillAnimationName { get; protected set; }
    public string CritAnimationName { get; protected set; }
    /// <summary>
    /// In ApplyUnit, Attack, Heal and ConvertKO choose one branch per target in that order of
    /// precedence, so Attack with a positive damage hides Heal. AIApplyUnit instead applies every
    /// flag that is set to each target.
    /// </summary>
    public bool Attack { get; protected set; }
    public bool Heal { get; protected set; }
    public bool ConvertKO { get; protected set; }
    /// <summary>
    /// Name of the proto unit summoned in place of a target when ConvertKO is set.
    /// </summary>
    public string ConvertUnitType { get; protected set; }
    public bool KillCam { get; protected set; }

    public override string ToString()
    {
        return "Animation: " +
            "Animation=" + AnimationName +
            ", KillAnimation=" + KillAnimationName +
            ", CritAnimation=" + CritAnimationName +
            ", Attack=" + Attack +
            ", Heal=" + Heal +
            ", ConvertKO=" + ConvertKO +
            ", ConvertUnitType=" + ConvertUnitType +
            ", KillCam=" + KillCam +
            ", " + base.ToString();
    }

    /// <summary>
    /// These report the configured flags directly, not the unit's current stats.
    /// </summary>
    public override bool GetDoesDamage()
    {
        return Attack;
    }

    public override bool GetDoesHeal()
    {
        return Heal;
    }

    public override bool GetDoesConvertKO()
    {
        return ConvertKO;
    }

    /// <summary>
    /// The values set here act as defaults for any attribute LoadXml does not find.
    /// </summary>
    public override void Init()
    {
        base.Init();
        AnimationName = "";
        KillAnimationName = "";
        CritAnimationName = "";
        Attack = false;
        Heal = false;
        ConvertKO = false;
        ConvertUnitType = "";
        KillCam = false;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        // GetAttrib is passed the current value as its fallback, so an absent attribute keeps the
        // Init default.
        AnimationName = root.GetAttrib("Animation", AnimationName);
        // A missing or empty Animation attribute logs an error and fails the whole load after the
        // base fields were read.
        if (string.IsNullOrEmpty(AnimationName))
        {
            FSim.Error("No animation specified for effect: " + Name);
            return false;
        }

        KillAnimationName = root.GetAttrib("KillAnimation", KillAnimationName);
        CritAnimationName = root.GetAttrib("CritAnimation", CritAnimationName);
        Attack = root.GetAttrib("Attack", Attack);
        Heal = root.GetAttrib("Heal", Heal);
        ConvertKO = root.GetAttrib("ConvertKO", ConvertKO);
        ConvertUnitType = root.GetAttrib("ConvertUnitType", ConvertUnitType);
        KillCam = root.GetAttrib("KillCam", KillCam);

        return true;
    }

    protected override void DeepCopyData(FSimEffect effect)
    {
        base.DeepCopyData(effect);
        // The target must be an FSimEffectAnimation, or this cast throws InvalidCastException.
        FSimEffectAnimation e = (FSimEffectAnimation)effect;
        e.AnimationName = AnimationName;
        e.KillAnimationName = KillAnimationName;
        e.CritAnimationName = CritAnimationName;
        e.Attack = Attack;
        e.Heal = Heal;
        e.ConvertKO = ConvertKO;
        e.ConvertUnitType = ConvertUnitType;
        e.KillCam = KillCam;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // The write order must match the read order in LoadInternal for the newest layout: names,
        // then Attack and Heal, then ConvertKO, the convert type and KillCam.
        writer.Write(AnimationName);
        writer.Write(KillAnimationName);
        writer.Write(CritAnimationName);
        writer.Write(Attack);
        writer.Write(Heal);
        writer.Write(ConvertKO);
        writer.Write(ConvertUnitType);
        writer.Write(KillCam);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        // Older saves lack some fields, so the stored version for this type picks which values
        // exist in the stream.
        int version = reader.GetVersion(typeof(FSimEffectAnimation));
        AnimationName = reader.ReadString();
        KillAnimationName = reader.ReadString();
        // CritAnimation has been stored since version 3; an older save gets an empty string, so a
        // crit falls back to "Critical" in ApplyUnit.
        if (version >= 3)
            CritAnimationName = reader.ReadString();
        else
            CritAnimationName = "";
        Attack = reader.ReadBool();
        Heal = reader.ReadBool();
        // Versions 0 and 1 stored extra values that are read and discarded so that later reads
        // stay aligned. Version 0 holds one int, and version 1 holds an int, a Fix64 and another
        // int; version 2 and up hold none.
        if (version < 2)
        {
            reader.ReadInt();
            if (version >= 1)
            {
                reader.ReadFix64();
                reader.ReadInt();
            }
        }
        // ConvertKO is stored from version 4 and ConvertUnitType from version 5; older saves get
        // false and an empty string.
        if (version >= 4)
            ConvertKO = reader.ReadBool();
        else
            ConvertKO = false;
        if (version >= 5)
            ConvertUnitType = reader.ReadString();
        else
            ConvertUnitType = "";
        KillCam = reader.ReadBool();
    }

    public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
    {
        // Resolves a single logical target. An invalid ID applies nothing and returns false.
        FSimID simID = parms.GetSimpleLogicalSimID(unit.SimWorld, unit.SimWorld.Random, "");
        if (simID == FSimID.Invalid)
            return false;

        List<FSimUnit> targetUnitList = new List<FSimUnit>();
        List<FPoint2> targetPositionList = new List<FPoint2>();
        // A unit target fills both lists. A tile target only adds a position, so the unit list
        // starts empty and the per-target loop below begins with no units.
        if (simID.IDType == FSimID.IDTypes.Unit)
        {
            FSimUnit target = unit.SimWorld.GetUnitByID(simID.ID);
            if (target == null)
                return false;
            targetUnitList.Add(target);
            targetPositionList.Add(target.Position);
        }
        else if (simID.IDType == FSimID.IDTypes.Tile)
        {
            targetPositionList.Add(unit.SimWorld.ConvertIDToFPoint2(simID.ID));
        }
        else
        {
            return false;
        }

        // handle chaining
        int chainCount = unit.Chain.Value;
        if (chainCount > 1)
        {
            // Chain 3 asks for up to two more targets and stops at the first failed search. The
            // list passed in is the one the damage loop walks, so chain targets get the same
            // treatment as the primary.
            for (int addChainTargets = 1; addChainTargets < chainCount; addChainTargets++)
            {
                if (!unit.SimWorld.FindChainTarget(unit, targetUnitList, unit.ProtoUnit.ChainDistance, unit.ProtoUnit.ChainAngle, Heal, ConvertKO))
                    break;
            }
        }

        FSimGear gear = null;
        // Gear that owns the casting spell is preferred; an attack without it falls back to the
        // unit's damage gear.
        if (Spell != null && Spell.OwnerType == FSimSpell.OwnerTypes.Gear)
            gear = unit.GetGearByProtoGearName(Spell.OwnerName);
        if (gear == null && Attack)
            gear = unit.GetDamageGear();

        // preserve "Execute" status of wounding gear for later
        bool executeAttack = gear != null && gear.ProtoGear != null && gear.ProtoGear.Execute;

        var totalDamageToTargets = 0;
        var totalHealedToTargets = 0;
        List<int> targetDamageToSend = new List<int>();
        List<int> targetHealToSend = new List<int>();
        bool unitKOd = false;
        bool wasCrit = false;
        bool didSmash = false;
        List<FDelayedSpellInvoke> pendingDelayedSpells = new List<FDelayedSpellInvoke>();

        List<FSimUnit> koedUnits = new List<FSimUnit>();
        bool primaryTargetKilled = false;

        for (int targetNum = 0; targetNum < targetUnitList.Count; targetNum++)
        {
            var t = targetUnitList[targetNum];
            // Only the primary target, and only its state before this hit, counts; a KO'd or
            // stunned primary later cancels revenge.
            if (t != null && targetNum == 0)
            {
                if (t.IsKO || t.IsStunned)
                    unitKOd = true;
            }

            // Damage and heal are read again for each target, so an earlier hit in the chain may
            // change what later targets get.
            int unitDamage = unit.GetDamage();
            int unitHeal = unit.BaseHeal.Value;

            if (Attack && unitDamage > 0)
            {
                // nonmove attack?
                if (parms.Revenge == false && unit.SimWorld.TurnPlayerID == unit.PlayerID)
                {
                    // This runs once per attacked target, so a three-target chain marks the attack
                    // and adds the extra turn time three times.
                    unit.SetAttackedThisTurn(true);
                    if (unit.SimWorld != null)
                        unit.SimWorld.AddTurnTimeRemaining(FSimWorld.cExtraTurnTimeOnAction);
                }

                if (t != null)
                {
                    // Smash!
                    if (t.GetCanMove(false, false, true) == false && unit.Smash.Value > 0)
                    {
                        // Only an immobile target takes the smash bonus. For example, damage 5
                        // with Smash 2 becomes 7, and that total also feeds the area damage and
                        // the DamageValue result.
                        unitDamage += unit.Smash.Value;
                        didSmash = true;
                    }

                    var tookFatalHit = false;
                    bool callRevenge = true;
                    // Only the primary hit of a non-revenge attack may trigger revenge through
                    // TakeDamage.
                    if (parms.Revenge || targetNum > 0)
                        callRevenge = false;

                    // The world's current delayed-spell and KO-passive lists point at this call's
                    // lists, and the Delay flags are set around TakeDamage. Together these let
                    // spells and KO passives triggered by the hit be collected and run near the
                    // end of this method, after the animation command is queued.
                    t.SimWorld.CurrentDelayedSpellList = pendingDelayedSpells;
                    t.SimWorld.CurrentDelayedKOPassiveUnitlList = koedUnits;

                    t.DelayKoSpell = true;
                    t.DelayDeathSpell = true;
                    t.DelayKOPassive = true;
                    var dmg = t.TakeDamage(unitDamage, unit.SimID, FSimID.Invalid,
                        unit.ProtoUnit.Execute == false && executeAttack == false,
                        false, null, callRevenge, out tookFatalHit,
                        unit.Pierce.Value, unit.ProtoUnit.PoisonUnitDamageMultiplier,
                        unit.Critical.Value, out wasCrit, true, "");
                    // wasCrit is an out argument of each call, so after the loop it holds the
                    // result of the last attacked target.
                    totalDamageToTargets += dmg;
                    t.DelayKoSpell = false;
                    t.DelayDeathSpell = false;
                    t.DelayKOPassive = false;

                    if (tookFatalHit)
                    {
                        // A fatal hit records -100000 instead of the damage amount. A fatal
                        // primary hit also cancels revenge.
                        targetDamageToSend.Add(-100000);
                        if (targetNum == 0)
                            primaryTargetKilled = true;
                    }
                    else
                    {
                        var unitHasDamageDealtSpell = false;
                        var executeSpellValid = false;
                        var killSpellValid = false;
                        if (unit.ProtoUnit.DamageDealtSpell != null)
                            unitHasDamageDealtSpell = true;
                        if (gear != null && gear.ProtoGear != null && gear.ProtoGear.DamageDealtSpell != null)
                            executeSpellValid = true;
                        // The kill spell is only considered for an execute attack, from the unit
                        // or its gear, on a target that is no longer alive. It runs only when the
                        // target matches the tags of every target requirement.
                        if (unit.ProtoUnit.Execute || executeAttack)
                        {
                            // handle kill spell
                            if (t.Alive == false && unit.ProtoUnit.KillSpell != null)
                            {
                                killSpellValid = true;
                                var spell = unit.ProtoUnit.KillSpell;
                                for (int c = 0; c < spell.TargetReqs.Count; c++)
                                {
                                    if (t.IsTags(unit.Player, spell.TargetReqs[c].TargetTags) == false)
                                    {
                                        killSpellValid = false;
                                        break;
                                    }
                                }
                            }
                        }

                        //if any of the spell evts are true, invoke spells, otherwise, skip
                        if (unitHasDamageDealtSpell == true || executeSpellValid == true || killSpellValid == true)
                        {
                            try
                            {
                                // Each push is paired with a pop in a finally block, so an
                                // exception inside DoSpell still leaves the sub-step stack
                                // balanced.
                                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                if (unitHasDamageDealtSpell == true)
                                    unit.DoSpell(unit.SimID, FSimID.Invalid, t.SimID, unit.ProtoUnit.DamageDealtSpell, false, false, true);
                                if (executeSpellValid == true)
                                    unit.DoSpell(unit.SimID, gear.SimID, t.SimID, gear.ProtoGear.DamageDealtSpell, false, false, true);
                                try
                                {
                                    // The kill spell runs four levels lower than the damage-dealt
                                    // spells, which run two levels lower.
                                    unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                    unit.SimWorld.SubStepManager.PushLowerAndDelay();
                                    if (killSpellValid == true)
                                        unit.DoSpell(unit.SimID, FSimID.Invalid, t.SimID, unit.ProtoUnit.KillSpell, false, false, true);
                                }
                                finally
                                {
                                    unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                    unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                }
                            }
                            finally
                            {
                                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                                unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
                            }
                        }

                        // Records the damage TakeDamage returned, which may differ from
                        // unitDamage.
                        targetDamageToSend.Add(dmg);
                    }
                }

                if (unit.GetDamageArea() > 0)
                {
                    List<FSimID> damageUnitsToSkip = new List<FSimID>();
                    if (t != null)
                        damageUnitsToSkip.Add(t.SimID);
                    // Area damage is centred on the target's position and skips the target itself,
                    // so the primary is not hit twice. Its total adds to totalDamageToTargets.
                    var dmg = unit.SimWorld.DoAreaDamage(unit, unit.Player, unit.Position, t.Position, unit.ProtoUnit.DamageAreaPattern, unit.GetDamageArea(), unitDamage,
                        damageUnitsToSkip, unit.SimID, "Tag.AttackAnimation.Attack", false);
                    totalDamageToTargets += dmg;
                }

                if (String.IsNullOrEmpty(Name) == false)
                {
                    if (t == null)
                        parms.AddResult(Name + ".DamageValue", FSimID.Invalid, unitDamage.ToString());
                    else
                    {
                        var id = t.SimID;
                        // The result records the requested damage, including smash, not the amount
                        // TakeDamage returned.
                        parms.AddResult(Name + ".DamageValue", id, unitDamage.ToString());
                    }
                }
            }
            else if (Heal && unitHeal > 0)
            {
                if (t != null)
                {
                    // The visual command gets the amount actually healed, while the HealValue
                    // result records the requested unitHeal.
                    var healedAmount = t.TakeHeal(unitHeal, unit.SimID, FSimID.Invalid, false, false, null);
                    totalHealedToTargets += healedAmount;
                    targetHealToSend.Add(healedAmount);

                    if (String.IsNullOrEmpty(Name) == false)
                    {
                        parms.AddResult(Name + ".HealValue", t.SimID, unitHeal.ToString());
                    }
                }
            }
            else if (ConvertKO)
            {
                FPoint2 convertPos = t.Position;
                FSimID sourceID = unit.SimID;
                // The death is credited to the casting unit unless WaitEventToSourceUnit routes it
                // to the effect's source.
                if (WaitEventToSourceUnit)
                {
                    sourceID = parms.SourceID;
                }
                // The target is destroyed at once so its tile is free before the summon uses
                // CastModes.EmptyTile at the same position.
                unit.SimWorld.DestroyUnit(t, /*force*/true, /*immediate*/true, "Death", sourceID, WaitEvent);
                var newUnit = unit.Player.SummonUnit(ConvertUnitType, convertPos, FSimSpell.CastModes.EmptyTile,
                        parms.SourceID, parms.SecondarySourceID, false, parms.SourceID, WaitEvent);

                if (String.IsNullOrEmpty(Name) == false)
                {
                    parms.AddResult(Name + ".SummonedUnitID", newUnit.SimID, newUnit.ID.ToString());
                }
            }
        }

        var createKillCam = false;

        List<string> animList = new List<string>();
        animList.Insert(0, AnimationName);

        // ShadowWraith attack animation is based on manual damage, not ProtoUnit BaseDamage
        if (unit.ProtoUnit.Name == "ShadowWraith" && animList[0] == "Attack")
        {
            // Picks a variant from how far current damage exceeds base damage. For example, damage
            // 7 on base 5 gives 2 and "Attack3"; a difference of 0 or above 4 keeps "Attack".
            int attackMultiplier = unit.GetDamage() - unit.ProtoUnit.BaseDamage ;
            switch(attackMultiplier)
            {
                case 1:
                    animList[0] = "Attack2";
                    break;
                case 2:
                    animList[0] = "Attack3";
                    break;
                case 3:
                    animList[0] = "Attack4";
                    break;
                case 4:
                    animList[0] = "Attack5";
                    break;
            }

        }
        // put the critical animation in front of the attack animation?
        if (wasCrit)
        {
            // The crit animation is put in front, giving for example [Critical, Attack]. A missing
            // CritAnimation falls back to "Critical".
            if (String.IsNullOrEmpty(CritAnimationName) == false)
                animList.Insert(0, CritAnimationName);
            else
                animList.Insert(0, "Critical");
        }

        // is only one unit/tile hit, and it is killing a unit?
        if (targetUnitList.Count == 1)
        {
            if (targetUnitList[0].IsKO == true || targetUnitList[0].Alive == false)
            {
                // Applies only when the single target is KO'd or dead and is tagged Hero or
                // Crystal. A kill cam then needs either a critical ShadowAssassin hit or a crystal
                // whose player has no crystal hitpoints left.
                if (targetUnitList[0].IsTag("Hero") || targetUnitList[0].IsTag("Crystal"))
                {
                    if (unit.ProtoUnit.Name == "ShadowAssassin" && wasCrit == true)
                    {
                        createKillCam = true;
                    }
                    else if (targetUnitList[0].IsTag("Crystal") && targetUnitList[0].Player.CrystalHitpoints <= 0)
                    {
                        createKillCam = true;
                    }

                    // prevent multiple kill cams from appearing on the same game step
                    if ((unit.SimWorld.StepNumber - unit.SimWorld.LastKillCamStep) == 1)
                    {
                        // With LastKillCamStep 10, step 11 is suppressed and leaves the record at
                        // 10, while step 12 records 12. Any qualifying hero or crystal KO outside
                        // that window records its step, whether or not a kill cam is created.
                        createKillCam = false;
                    }
                    else
                    {
                        unit.SimWorld.LastKillCamStep = unit.SimWorld.StepNumber;
                    }

                    if (createKillCam)
                    {
                        // KillCamIn is queued before the animation command, which waits for
                        // "Event.KillCamIn.Done". KillCamOut waits for the attacker's
                        // "Tag.AttackAnimation.End".
                        var killCamInCmd = new FVisCommandKillCamIn(unit.ID, targetUnitList[0].ID);
                        unit.SimWorld.AddVisCommand(killCamInCmd);
                        var killCamOutCmd = new FVisCommandKillCamOut(unit.ID, targetUnitList[0].ID);
                        killCamOutCmd.SetWaitData(unit.SimID, "Tag.AttackAnimation.End");
                        unit.SimWorld.AddVisCommand(killCamOutCmd);
                    }
                }
            }
        }

        // knockback
        if (unit.Knockback.Value > 0 && parms.Revenge == false && targetUnitList.Count > 0 && targetUnitList[0].IsTag("Hero"))
        {
            // The target slides away from the attacker by the Knockback value, and only a
            // Hero-tagged first target is moved.
            var result = GetKnockbackDirection(unit.Position, targetUnitList[0].Position);
            if (result != FSimWorld.SlideUnitDirections.None)
                unit.SimWorld.SlideUnit(targetUnitList[0], result, unit.Knockback.Value, true);
        }

        // Revenge for primary target!
        var ok = true;
        // Revenge is skipped when the primary was already KO'd or stunned before the hit or died
        // from it. It is also skipped for allies and for effects that are themselves revenge.
        if (unitKOd || primaryTargetKilled)
            ok = false;

        bool tookRevenge = false;
        if (targetUnitList.Count > 0 && parms.Revenge == false && (unit.Player.IsAlly(targetUnitList[0].PlayerID) == false))
        {
            if (ok == true)
                tookRevenge = targetUnitList[0].DoRevenge(unit);
        }

        // invoke delayed spells
        try
        {
            // Spells deferred during damage run here, after revenge and before the visual command
            // is queued, three sub-step levels lower.
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            for (int j = 0; j < pendingDelayedSpells.Count; j++)
            {
                var di = pendingDelayedSpells[j];
                if (di != null)
                {
                    di.Invoke();
                }
            }
        }
        finally
        {
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
        }

        // send visualization command
        var gearName = "";
        var spellName = "";
        // Only the gear's proto name is sent. The spell name is sent only when a spell owns this
        // effect.
        if (gear != null)
            gearName = gear.ProtoGear.Name;
        if (Spell != null)
            spellName = Spell.Name;
        // One command carries every target. The damage list has an entry only for each target
        // actually hit by the attack, and the heal list has one for each healed target.
        var cmd = new FVisCommandAnimation(unit, Name, animList, gearName, spellName, targetUnitList, targetPositionList,
            targetDamageToSend, targetHealToSend, tookRevenge, wasCrit, didSmash);
        if (createKillCam)
            cmd.SetWaitData(FSimID.Invalid, "Event.KillCamIn.Done");
        unit.SimWorld.AddVisCommand(cmd);

        // after the visualization command is queued, run the killed-object actions
        try
        {
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            unit.SimWorld.SubStepManager.PushLowerAndDelay();
            for (int i = 0; i < koedUnits.Count; i++)
            {
                var koedObject = koedUnits[i];
                if (koedObject != null)
                    koedObject.SimWorld.CheckKODSpells(koedObject);
            }
        }
        finally
        {
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
            unit.SimWorld.SubStepManager.Pop_PushLowerAndDelay();
        }

        // Returns true once a target resolves, even if no damage or heal was applied.
        return true;
    }

    /// <summary>
    /// The x axis wins over z. For example, unit (2,5) and target (3,1) give Right, and equal
    /// positions give None.
    /// </summary>
    protected FSimWorld.SlideUnitDirections GetKnockbackDirection(FPoint2 unitPos, FPoint2 targetPos)
    {
        var result = FSimWorld.SlideUnitDirections.None;
        if (targetPos.x > unitPos.x)
        {
            result = FSimWorld.SlideUnitDirections.Right;
        }
        else if (targetPos.x < unitPos.x)
        {
            result = FSimWorld.SlideUnitDirections.Left;
        }
        else if (targetPos.z > unitPos.z)
        {
            result = FSimWorld.SlideUnitDirections.Up;
        }
        else if (targetPos.z < unitPos.z)
        {
            result = FSimWorld.SlideUnitDirections.Down;
        }

        return result;
    }
    /// <summary>
    /// AI version of ApplyUnit. It needs a unit target and a proto gear named by the spell's owner,
    /// totals chain damage in one call, applies revenge once at the end and then checks KO
    /// passives.
    /// </summary>
    public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
    {
        // An effect that only plays an animation changes nothing in the AI world, so it succeeds
        // without work.
        if (Attack == false && Heal == false && ConvertKO == false)
            return true;

        // Get a dummy proto gear
        FSimProtoGear gear = null;
        // The gear is looked up by the spell's owner name whatever the owner type, and an effect
        // without a spell or a known proto gear returns false.
        if (Spell != null && String.IsNullOrEmpty(Spell.OwnerName) == false)
            gear = FSimProtoGearManager.GetProtoGear(Spell.OwnerName);
        if (gear == null)
            return false;

        // Find the primary target
        // Note: In the AI, the timed event with the attack effect only happens once, whereas in the main game an
        // attack effect can fire on each frame (and/or more than once on a frame, for multi-attack units). Therefore
        // we need to calculate the proper total damage (including chain) here, rather than just trying to mimic the
        // actual game code.
        if (parms.Targets == null || parms.Targets.Count == 0 || parms.Targets[0].IDType != FSimID.IDTypes.Unit)
            return false;
        int primaryTargetId = parms.Targets[0].ID;
        FSimAIUnit primaryTarget = world.GetUnit(primaryTargetId);
        if (primaryTarget == null)
            return false;

        var targetList = new List<FSimAIUnit>();
        targetList.Add(primaryTarget);

        //Chain
        if (unit.Chain > 1)
        {
            for (int addChainTargets = 1; addChainTargets < unit.Chain; addChainTargets++)
            {
                if (!world.FindChainTarget(unit, targetList, unit.ChainDistance, unit.ChainAngle, Heal, ConvertKO))
                    break;
            }
        }

        // Revenge eligibility is decided from the primary's state before any damage in this pass.
        bool callRevenge = !primaryTarget.KO && primaryTarget.CanRevenge && !primaryTarget.Stunned;

        // Apply each effect to each target
        // Note: "For" loop is in case we have one more multi-chain or AOE where we need to apply to multiple targets
        List<FSimAIUnit> delayedKotdPassiveTargets = new List<FSimAIUnit>();
        // KO passives triggered during this pass are gathered in this list and checked after
        // revenge.
        world.CurrentDelayedKOPassiveUnitlList = delayedKotdPassiveTargets;

        for (int i = 0; i < targetList.Count; i++)
        {
            bool isPrimaryTarget = (targetList[i] == primaryTarget);
            if (Attack && unit.Attack > 0)
            {
                // Only the primary target in a non-revenge pass gets the dodge rule in
                // AIApplyDamage.
                AIApplyDamage(unit, targetList[i], world, gear, isPrimaryTarget && !parms.Revenge);
            }
            if (Heal && unit.Heal > 0)
            {
                AIApplyHeal(unit, targetList[i], world, gear);
            }
            if (ConvertKO)
            {
                AIApplyConvert(unit, targetList[i], world, parms);
            }
        }

        // After we're done, apply revenge to the primary target
        if (callRevenge && !parms.Revenge && !unit.Player.IsAlly(primaryTarget.Player))
        {
            // Revenge is the primary target casting its "Attack" spell at the attacker.
            var revengeSpell = primaryTarget.GetSpell("Attack", unit);
            primaryTarget.DoSpell(primaryTarget.SimID, unit.SimID, revengeSpell, world, true);
        }

        // Detect any passive change
        for (int i = 0; i < delayedKotdPassiveTargets.Count; i++)
        {
            FSimAIUnit targetUnit = delayedKotdPassiveTargets[i];
            if (targetUnit != null)
                world.CheckKODUnitSpells(targetUnit);
        }

        return true;
    }

    /// <summary>
    /// Applies one hit to t in the AI world. This covers dodge, poison and smash multipliers,
    /// follow-up spells, area damage, knockback and removal of a killed target.
    /// </summary>
    protected void AIApplyDamage(FSimAIUnit a, FSimAIUnit t, FSimAIWorld world, FSimProtoGear gear, bool primaryTargetNonRevenge)
    {
        // Special Dodge behavior only applies to primary target
        if (primaryTargetNonRevenge && t.Dodge >= 100)
        {
            // A full dodge, 100 or more, skips damage to the primary but still applies area damage
            // and knockback.
            if (a.DamageArea > 0)
            {
                var damageUnitsToSkip = new List<FSimID>() { t.SimID };
                world.DoAreaDamage(a.SimID, t.Position, a.Position, a.DamageArea, a.Attack, a.ProtoUnit.DamageAreaPattern, damageUnitsToSkip);
            }
            if (a.Knockback > 0)
            {
                AIApplyKnockback(world, a, t);
            }
            return;
        }

        if (!t.KO)
        {
            // For example, Attack 4 and Smash 2 on a rooted, poisoned target with multiplier 2
            // deal (4+2)*2 = 12.
            var damage = t.Poison ? a.ProtoUnit.PoisonUnitDamageMultiplier : 1;
            var executeAttack = gear != null && gear.Execute;
            var didSmash = (a.Smash > 0 && (!t.ProtoUnit.Moveable || t.Rooted || t.Stunned)) ? a.Smash : 0;

            t.DelayKOPassive = true;
            bool tookFatalHit;
            t.TakeDamage(a.SimID, world, (a.Attack + didSmash) * damage, a.Pierce, a.ProtoUnit.Execute == false && executeAttack == false, out tookFatalHit);
            t.DelayKOPassive = false;

            if (a.ProtoUnit.DamageDealtSpell != null)
                a.DoSpell(a.SimID, t.SimID, a.ProtoUnit.DamageDealtSpell, world);
            // gear is non-null here because AIApplyUnit returns false before calling this without
            // one.
            if (gear.DamageDealtSpell != null)
                a.DoSpell(a.SimID, t.SimID, gear.DamageDealtSpell, world);
            // Here the kill spell fires on any fatal hit, without the execute and tag checks of
            // ApplyUnit.
            if (tookFatalHit && a.ProtoUnit.KillSpell != null)
                a.DoSpell(a.SimID, t.SimID, a.ProtoUnit.KillSpell, world);

            if (a.DamageArea > 0)
            {
                var damageUnitsToSkip = new List<FSimID>() { t.SimID };
                world.DoAreaDamage(a.SimID, t.Position, a.Position, a.DamageArea, a.Attack, a.ProtoUnit.DamageAreaPattern, damageUnitsToSkip);
            }
            if (a.Knockback > 0)
            {
                AIApplyKnockback(world, a, t);
            }

            // Cleanup
            if (tookFatalHit)
                world.DestroyUnit(t);
        }
    }

    protected void AIApplyHeal(FSimAIUnit source, FSimAIUnit target, FSimAIWorld world, FSimProtoGear gear)
    {
        target.TakeHeal(world, source.Heal);
    }

    protected void AIApplyKnockback(FSimAIWorld world, FSimAIUnit unit, FSimAIUnit target)
    {
        // Uses the same axis priority as ApplyUnit's knockback.
        var result = GetKnockbackDirection(unit.Position, target.Position);
        if (result != FSimWorld.SlideUnitDirections.None)
            world.SlideUnit(target, result, unit.Knockback, true);
    }

    protected void AIApplyConvert(FSimAIUnit source, FSimAIUnit target, FSimAIWorld world, FSimTargetData parms)
    {
        var convertPos = target.Position;
        // The target is removed before the proto lookup, so an unknown ConvertUnitType leaves the
        // tile empty with no result recorded.
        world.DestroyUnit(target);
        var p = FSimProtoUnitManager.GetProtoUnit(ConvertUnitType);
        if (p == null)
            return;
        var newUnit = world.SummonUnit(p, convertPos, source.Player);

        if (String.IsNullOrEmpty(Name) == false)
        {
            // The result value is the new unit's SimID number, whereas ApplyUnit records
            // newUnit.ID.
            parms.AddResult(Name + ".SummonedUnitID", newUnit.SimID, newUnit.SimID.ID.ToString());
        }
    }
}

//=============================================================================
// class FSimEffectBoundHealthUnit
//=============================================================================
public class FSimEffectBoundHealthUnit : FSimEffect
{
    public override string ToString()
    {
        return "BoundHealthUnit: " + base.ToString();
    }

    public override void Init()
    {
        base.Init();
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;
        return true;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }

    public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
    {
        // Clamps hitpoints down to the current maximum; for example, 12 with maximum 10 becomes
        // 10, and values at or below maximum are left unchanged.
        if (unit.Hitpoints > unit.MaximumHitpoints.Value)
        {
            unit.SetHitpoints(unit.MaximumHitpoints.Value, parms.SourceID, parms.SecondarySourceID, true, false, 0, 0, true, null, true);
        }
        return true;
    }
}

//=============================================================================
// class FSimEffectConvertUnit
//=============================================================================
[SaveVersion(0)]
public class FSimEffectConvertUnit : FSimEffect
{
    /// <summary>
    /// Names a fixed new owner. When empty, the new owner is picked relative to the source player.
    /// </summary>
    public string PlayerName { get; protected set; }

    public override string ToString()
    {
        return "ConvertUnit: " +
            "Player=" + PlayerName +
            ", " + base.ToString();
    }

    public override void Init()
    {
        base.Init();
        PlayerName = "";
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;
        PlayerName = root.GetAttrib("Player", PlayerName);
        return true;
    }

    protected override void DeepCopyData(FSimEffect effect)
    {
        base.DeepCopyData(effect);
        FSimEffectConvertUnit e = (FSimEffectConvertUnit)effect;
        e.PlayerName = PlayerName;
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(PlayerName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        PlayerName = reader.ReadString();
    }

    public override bool ApplyUnit(FSimUnit simUnit, FSimEffectInstance sei, FSimTargetData parms)
    {
        // The unit's current player is captured before conversion so the visual command gets both
        // the old and new player IDs.
        var sourcePlayer = simUnit.Player;
        if (sourcePlayer == null)
            return false;

        var ourPlayer = parms.GetSourcePlayer(simUnit.SimWorld);
        if (ourPlayer == null)
            return false;

        FSimPlayer newOwner = null;
        if (String.IsNullOrEmpty(PlayerName) == false)
        {
            newOwner = simUnit.SimWorld.GetPlayer(PlayerName);
        }
        else
        {
            // A unit not owned by the source player goes to the source player, and one already
            // owned by it goes to that player's enemy.
            if (simUnit.Player != ourPlayer)
                newOwner = ourPlayer;
            else if (simUnit.Player == ourPlayer)
                newOwner = simUnit.SimWorld.GetEnemyPlayer(ourPlayer);
        }

        // A failed conversion returns false and queues no visual command.
        if (simUnit.ConvertPlayer(newOwner) == false)
            return false;

        var convertCmd = new FVisCommandConvertUnit(simUnit, sourcePlayer.ID, newOwner.ID);
        simUnit.SimWorld.AddVisCommand(convertCmd);
        return true;
    }
}
} // namespace TangoSim
