/*
 * Unit-tests the simulation and a few client helpers without an app or server. The helpers build
 * an 8×8 world with players A and B and register two protos: Soldier with 10 hitpoints and 3
 * damage, and an executing Assassin with 10 hitpoints and 20 damage. Each proto's only spell holds
 * a single attack-animation effect. Summon places units on tiles, and Apply runs an effect with
 * one given source and one target. The tests check unit state and the vis commands the world
 * records. Other tests cover effects built from XML, ray casts against meshes and colliders with
 * binary round trips, client info loading, and a physics force area stepped through frames.
 */
using System.IO;
using System.Linq;
using System.Xml;
using TangoSim;
using UnityEngine;
using Xunit;

public class TangoSimTests
{
	static XmlElement Xml(string text)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return doc.DocumentElement;
	}

	/// <summary>
	/// Init runs before LoadXml, and the assert makes a malformed test string fail here instead of
	/// later in the test.
	/// </summary>
	static T Effect<T>(string xml) where T : FSimEffect, new()
	{
		T effect = new T();
		effect.Init();
		Assert.True(effect.LoadXml(Xml(xml)));
		return effect;
	}

	/// <summary>A proto whose Attack spell is an attack animation effect.</summary>
	static void Proto(string name, int hitpoints, int damage, bool execute = false)
	{
		// ChainDistance 2 and ChainAngle 180 decide which extra units the chain test reaches.
		FSimProtoUnit proto = new FSimProtoUnit(name) { BaseHitpoints = hitpoints, BaseDamage = damage, Execute = execute, ChainDistance = 2, ChainAngle = 180 };
		FSimSpell attack = new FSimSpell("Attack");
		attack.AddEffect(Effect<FSimEffectAnimation>("<Animation Name='Hit' Animation='Attack' Attack='true'/>"));
		proto.Spells.Add(attack);
		FSimProtoUnitManager.Add(proto);
	}

	static FSimWorld World(out FSimPlayer a, out FSimPlayer b)
	{
		Proto("Soldier", 10, 3);
		Proto("Assassin", 10, 20, true);
		FSimWorld world = new FSimWorld(8, 8, 1);
		a = new FSimPlayer(world, "A");
		b = new FSimPlayer(world, "B");
		return world;
	}

	static FSimUnit Summon(FSimPlayer player, string type, int x, int z)
	{
		// Summons onto an empty tile, passing FSimID.Invalid for every ID argument and an empty
		// string for the last.
		return player.SummonUnit(type, new FPoint2(x, z), FSimSpell.CastModes.EmptyTile, FSimID.Invalid, FSimID.Invalid, false, FSimID.Invalid, "");
	}

	static bool Apply(FSimEffect effect, FSimUnit unit, FSimUnit source, FSimUnit target)
	{
		// Only the source and a single target are filled in; a fresh effect instance is passed on
		// each call.
		FSimTargetData parms = new FSimTargetData { SourceID = source.SimID };
		parms.Targets.Add(target.SimID);
		return effect.ApplyUnit(unit, new FSimEffectInstance(), parms);
	}

	static FVisCommandAnimation LastAnimation(FSimWorld world) { return world.VisCommands.OfType<FVisCommandAnimation>().Last(); }

	[Fact]
	public void AnAttackDamagesItsTargetWhichStrikesBack()
	{
		FSimPlayer a, b;
		FSimWorld world = World(out a, out b);
		FSimUnit attacker = Summon(a, "Soldier", 1, 1), target = Summon(b, "Soldier", 2, 1);
		Assert.True(Apply(attacker.ProtoUnit.Spells[0].Effects[0], attacker, attacker, target));
		// Soldier damage is 3, so the target drops from 10 to 7 and its strike back takes the
		// attacker to 7 as well.
		Assert.Equal(7, target.Hitpoints);
		Assert.Equal(7, attacker.Hitpoints);
		FVisCommandAnimation cmd = LastAnimation(world);
		Assert.Equal(new[] { 3 }, cmd.TargetDamage);
		Assert.True(cmd.TookRevenge);
	}

	[Fact]
	public void AHealHealsAConvertChangesOwnerAndAChainReachesTheNextTarget()
	{
		FSimPlayer a, b;
		FSimWorld world = World(out a, out b);
		FSimUnit healer = Summon(a, "Soldier", 0, 0), ally = Summon(a, "Soldier", 1, 0);
		healer.BaseHeal.Value = 2;
		ally.SetHitpoints(5, FSimID.Invalid, FSimID.Invalid, true, false, 0, 0, true, null, true);
		Assert.True(Apply(Effect<FSimEffectAnimation>("<Animation Animation='Heal' Heal='1'/>"), healer, healer, ally));
		// The expected 7 is the ally's 5 plus the healer's BaseHeal of 2.
		Assert.Equal(7, ally.Hitpoints);

		FSimUnit enemy = Summon(b, "Soldier", 5, 5);
		// The convert is applied to the enemy with the healer as source, so the enemy passes to A
		// and the command records B as the former owner.
		Assert.True(Apply(Effect<FSimEffectConvertUnit>("<ConvertUnit/>"), enemy, healer, enemy));
		Assert.Same(a, enemy.Player);
		Assert.Equal(b.ID, world.VisCommands.OfType<FVisCommandConvertUnit>().Single().FromPlayerID);

		// The first target at (2,3) is adjacent to the chainer, and the second at (4,3) is 2 tiles
		// further on, within ChainDistance 2. The unit at (7,7) is out of reach.
		FSimUnit chainer = Summon(a, "Soldier", 1, 3), first = Summon(b, "Soldier", 2, 3), second = Summon(b, "Soldier", 4, 3), far = Summon(b, "Soldier", 7, 7);
		chainer.Chain.Value = 3;
		Apply(chainer.ProtoUnit.Spells[0].Effects[0], chainer, chainer, first);
		// The first two targets each lose 3 (10 becomes 7), while the far unit keeps 10.
		Assert.Equal(new[] { 7, 7, 10 }, new[] { first.Hitpoints, second.Hitpoints, far.Hitpoints });
	}

	[Fact]
	public void AHitToZeroKnocksOutButAnExecutingHitKillsAndRemovesTheUnit()
	{
		FSimPlayer a, b;
		FSimWorld world = World(out a, out b);
		FSimUnit soldier = Summon(a, "Soldier", 0, 0), target = Summon(b, "Soldier", 1, 0);
		// Damage 10 equals the target's 10 hitpoints, so the hit knocks it out: it stays in the
		// world and does not strike back, leaving the soldier at 10.
		soldier.Damage.Value = 10;
		Apply(soldier.ProtoUnit.Spells[0].Effects[0], soldier, soldier, target);
		Assert.True(target.IsKO);
		Assert.Same(target, world.GetUnitByID(target.ID));
		Assert.Equal(10, soldier.Hitpoints);
		Assert.Equal(-100000, LastAnimation(world).TargetDamage[0]);

		// The Assassin's Execute flag turns a lethal hit into a kill that also removes the victim
		// from the world's lookup.
		FSimUnit assassin = Summon(a, "Assassin", 0, 1), victim = Summon(b, "Soldier", 1, 1);
		Apply(assassin.ProtoUnit.Spells[0].Effects[0], assassin, assassin, victim);
		Assert.False(victim.Alive);
		Assert.Null(world.GetUnitByID(victim.ID));
	}

	[Fact]
	public void TheAIsLookaheadAttackHitsItsCopyAndNotTheWorld()
	{
		FSimPlayer a, b;
		FSimWorld world = World(out a, out b);
		FSimUnit attacker = Summon(a, "Soldier", 0, 0), target = Summon(b, "Soldier", 1, 0);
		// The spell names gear Sword as its owner, so that gear is registered first.
		FSimProtoGearManager.Add(new FSimProtoGear("Sword"));
		FSimSpell swing = new FSimSpell("Swing") { OwnerType = FSimSpell.OwnerTypes.Gear, OwnerName = "Sword" };
		swing.AddEffect(Effect<FSimEffectAnimation>("<Animation Animation='Attack' Attack='true'/>"));
		FSimAIWorld ai = new FSimAIWorld(world);
		ai.GetUnit(attacker.ID).DoSpell(attacker.SimID, target.SimID, swing, ai);
		// DoSpell acts on the AI world's own units: the copy's target drops to 7 while the real
		// target stays at 10.
		Assert.Equal(7, ai.GetUnit(target.ID).Hitpoints);
		Assert.Equal(10, target.Hitpoints);
	}

	[Fact]
	public void CreateVariableDefinesATriggerVariableAndRefusesABadValue()
	{
		FSimWorld world = new FSimWorld(4, 4, 1);
		FSimTargetData parms = new FSimTargetData();
		Assert.True(Effect<FSimEffectCreateVariable>("<CreateVariable Variable='Gold' Value='5'/>").ApplyWorld(world, parms));
		Assert.Equal(5, world.Triggers.GetVariable("Gold").Value);
		// Defining an existing variable again fails and leaves it at 5.
		Assert.False(Effect<FSimEffectCreateVariable>("<CreateVariable Variable='Gold' Value='6'/>").ApplyWorld(world, parms));
		// The value may name an existing variable, whose value is copied.
		Assert.True(Effect<FSimEffectCreateVariable>("<CreateVariable Variable='Copy' Value='Gold'/>").ApplyWorld(world, parms));
		Assert.Equal(5, world.Triggers.GetVariable("Copy").Value);
		// A value that is neither a number nor a known variable fails and defines nothing.
		Assert.False(Effect<FSimEffectCreateVariable>("<CreateVariable Variable='Bad' Value='lots'/>").ApplyWorld(world, parms));
		Assert.Null(world.Triggers.GetVariable("Bad"));
	}

	/// <summary>
	/// Parses a comma-separated x,y,z string into a fixed-point vector.
	/// </summary>
	static FixVector3 V(string text) { return FixVector3.Parse(text); }

	[Fact]
	public void ARayHitsTheMeshAndTheColliderAtTheRightDistanceAndMissesBeside()
	{
		// Two triangles covering the square from 0 to 2 in x and z at y=0; a downward ray from y=5
		// at (1.5, 0.25) hits at t=5, while x=2.5 lies outside.
		FSimMesh mesh = FSimMesh.Create(new[] { V("0,0,0"), V("2,0,0"), V("0,0,2"), V("2,0,2") }, new[] { 0, 2, 1, 1, 2, 3 }, 1);
		Fix64 t = Fix64.Zero;
		Assert.True(mesh.RayIntersect(V("1.5,5,0.25"), V("0,-1,0"), ref t));
		Assert.Equal((Fix64)5L, t);
		Assert.False(mesh.RayIntersect(V("2.5,5,1"), V("0,-1,0"), ref t));

		FSimCollider collider = new GameObject("Collider").AddComponent<FSimCollider>();
		collider.SimMesh = mesh;
		// Translating by 10 in x and scaling x and z by 2 makes the collider span x 10..14 and z
		// 0..4, so a ray at (13,3) hits (13,0,3) and one at x=15 misses.
		collider.SimTransform = new FFixTransform(V("10,0,0"), FixQuaternion.identity, V("2,1,2"));
		FixVector3 hit = FixVector3.zero;
		Assert.True(collider.RayIntersect(V("13,5,3"), V("0,-1,0"), ref hit));
		Assert.Equal(V("13,0,3"), hit);
		Assert.False(collider.RayIntersect(V("15,5,3"), V("0,-1,0"), ref hit));
		// Writes the collider, loads the bytes back through OnAfterDeserialize, and expects
		// OnBeforeSerialize to reproduce the same bytes.
		FBinWriter transform = new FBinWriter();
		collider.BinWrite(transform);
		collider.SerializedData = transform.ToArray();
		collider.OnAfterDeserialize();
		collider.OnBeforeSerialize();
		Assert.Equal(transform.ToArray(), collider.SerializedData);
		Object.DestroyImmediate(collider.gameObject);

		mesh.OnBeforeSerialize();
		byte[] saved = mesh.SerializedMeshData;
		// The mesh read back serializes to the same bytes and still answers the same ray.
		FSimMesh copy = FSimMesh.CreateFromBinReader(new FBinReader(saved));
		copy.OnBeforeSerialize();
		Assert.Equal(saved, copy.SerializedMeshData);
		Assert.True(copy.RayIntersect(V("1.5,5,0.25"), V("0,-1,0"), ref t));
		FBinWriter other = new FBinWriter();
		other.WriteTag("OtherMesh", 0);
		// A stream tagged OtherMesh is refused with null.
		Assert.Null(FSimMesh.CreateFromBinReader(new FBinReader(((MemoryStream)other.Stream).ToArray())));
	}

	[Fact]
	public void UnitAndSpellClientInfoLoadFromXml()
	{
		FSimProtoUnit proto = new FSimProtoUnit("Knight");
		proto.ClientInfo = FClientInfoHelpers.LoadSimProtoUnitClientInfo(Xml("<Unit GOTree='KnightTree' MovementSpeed='2.5' FixedRotation='0,90,0'/>"), null);
		FSimProtoUnitClientInfo unitInfo = proto.GetClientInfo();
		Assert.Equal("KnightTree", unitInfo.GOTreeName);
		Assert.Equal(2.5f, unitInfo.MovementSpeed);
		Assert.Equal(V("0,90,0"), unitInfo.FixedRotation);
		// DeathFX is absent from the XML, so this checks its default.
		Assert.Equal("GenericDeathPoof", unitInfo.DeathFX);

		FSimSpellClientInfo spellInfo = FClientInfoHelpers.LoadSimSpellClientInfo(Xml("<Spell SpellInvokeSound='Boom'/>"), null);
		// Passing existing info returns that same object, overwriting the sound and adding the
		// buff effect.
		Assert.Same(spellInfo, FClientInfoHelpers.LoadSimSpellClientInfo(Xml("<Spell SpellInvokeSound='Bang' BuffEffect='Glow'/>"), spellInfo));
		Assert.Equal("Bang", spellInfo.SpellInvokeSoundSet);
		Assert.Equal("Glow", spellInfo.BuffEffect);
	}

	static Rigidbody Body(string name, Vector3 position, bool kinematic)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<SphereCollider>();
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.isKinematic = kinematic;
		return body;
	}

	[Fact]
	public void AForceAreaPushesABodyInsideItAndNotOneOutside()
	{
		// Inside sits at distance 1 within radius 4, outside sits at distance 10, and pinned is
		// within range but kinematic.
		Rigidbody inside = Body("Inside", new Vector3(1f, 0f, 0f), false), outside = Body("Outside", new Vector3(10f, 0f, 0f), false), pinned = Body("Pinned", new Vector3(0f, 0f, 1f), true);
		GameObject area = new GameObject("Area");
		FForceInArea force = area.AddComponent<FForceInArea>();
		force.Radius = 4f;
		for (int i = 0; i < 3; i++)
			EngineHost.Frame(0.1f);
		// After three 0.1-second frames the force component has removed itself.
		Assert.Null(area.GetComponent<FForceInArea>());
		// Expects 5 × (1 − 0.5/4) = 4.375 times the fixed time step, compared to four decimals.
		Assert.Equal(5f * (1f - 0.5f / 4f) * Time.fixedDeltaTime, inside.velocity.x, 4);
		Assert.Equal(Vector3.zero, outside.velocity);
		Assert.Equal(Vector3.zero, pinned.velocity);
		foreach (Rigidbody body in new[] { inside, outside, pinned })
			Object.DestroyImmediate(body.gameObject);
		Object.DestroyImmediate(area);
	}

	[Fact]
	public void XmlEffectsAreCreatedFromTheirNodes()
	{
		FEffectUnlockLevel unlock = Assert.IsType<FEffectUnlockLevel>(FEffect.CreateFromXmlNode(Xml("<UnlockLevel Name='Level2'/>")));
		Assert.Equal("Level2", unlock.LevelName);
		Assert.IsType<FEffectGrantPart>(FEffect.CreateFromXmlNode(Xml("<GrantPart Name='Helm'/>")));
		Assert.IsType<FEffectFTUEDone>(FEffect.CreateFromXmlNode(Xml("<FTUEDone/>")));
		// UnlockLevel without a Name attribute gives null, just like an unknown element.
		Assert.Null(FEffect.CreateFromXmlNode(Xml("<UnlockLevel/>")));
		Assert.Null(FEffect.CreateFromXmlNode(Xml("<Unknown/>")));
	}
}
