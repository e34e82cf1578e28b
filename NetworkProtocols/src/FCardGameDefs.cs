/*
 * Two classes implement TangoSim.IClientInfo and hold settings read from XML attributes: one for
 * unit prototypes and one for spells. In each, Init assigns fixed defaults, LoadXml overwrites
 * only the attributes that the element actually contains, and DeepCopy builds a new instance
 * holding the same values. Because every setter is protected, these three methods (or a subclass)
 * are the only places that can change the values once the object is built. DeepCopy does not call
 * Init, so the copy takes its state entirely from the source object.
 */
using System.Xml;

public class FSimProtoUnitClientInfo : TangoSim.IClientInfo
{
    /// <summary>
    /// Not used by Init, which sets MovementSpeed to 3.0 on its own.
    /// </summary>
    public static float DefaultMovementSpeed = 2.5f;

    /// <summary>
    /// Protected setters still allow the object initializer in DeepCopy, because that code runs
    /// inside this class.
    /// </summary>
    public string GOTreeName { get; protected set; }
    public string ProjectileGOTree { get; protected set; }
    public float ProjectileSpeed { get; protected set; }
    public float ProjectileParabolicHeight { get; protected set; }
    public float ProjectilePreUpdate { get; protected set; }
    public bool HasUINode { get; protected set; }
    public bool HideStats { get; protected set; }
    public bool ForceStats { get; protected set; }
    public float MovementSpeed { get; protected set; }
    public bool DefaultMovementSpeedScaling { get; protected set; }
    public float BoredTimeout { get; protected set; }
    public float BoredTimeoutVariance { get; protected set; }
    public bool RandomRotation { get; protected set; }
    public bool NoRotation { get; protected set; }
    /// <summary>
    /// A FixVector3 property, so LoadXml reads it through a GetAttrib overload that takes a
    /// FixVector3 fallback, not a string, float or bool one.
    /// </summary>
    public FixVector3 FixedRotation { get; protected set; }
    public bool CenterOnTile { get; protected set; }
    public string DeathFX { get; protected set; }
    public string DamageTakenSoundSet { get; protected set; }

    #region IClientInfo implementation
    /// <summary>
    /// Sets defaults that LoadXml then overrides per attribute, so Init must run first.
    /// </summary>
    public void Init()
    {
        GOTreeName = string.Empty;
        ProjectileGOTree = string.Empty;
        ProjectileSpeed = 3.0f;
        ProjectileParabolicHeight = 1.25f;
        ProjectilePreUpdate = 0.1f;
        HasUINode = true;
        HideStats = false;
        ForceStats = false;
        MovementSpeed = 3.0f;
        DefaultMovementSpeedScaling = true;
        BoredTimeout = 60.0f;
        BoredTimeoutVariance = 20.0f;
        RandomRotation = false;
        NoRotation = false;
        // FixVector3.zero is the default, which LoadXml keeps unless a FixedRotation attribute is
        // present.
        FixedRotation = FixVector3.zero;
        CenterOnTile = false;
        DeathFX = "GenericDeathPoof";
        // Null rather than empty, unlike the other strings, so callers can tell that no sound set
        // was given.
        DamageTakenSoundSet = null;
    }
    /// <summary>
    /// LoadXml may run more than once to layer elements. For example, Init sets MovementSpeed to
    /// 3.0, an element with MovementSpeed="4" makes it 4, and a later element without that
    /// attribute leaves it at 4.
    /// </summary>
    public void LoadXml(XmlElement root)
    {
        // A null element keeps every default.
        if (root == null)
        {
            return;
        }

        // Each attribute falls back to its current value, so missing attributes keep the Init
        // defaults or earlier loads.
        GOTreeName = root.GetAttrib("GOTree", GOTreeName);
        ProjectileGOTree = root.GetAttrib("ProjectileGOTree", ProjectileGOTree);
        ProjectileSpeed = root.GetAttrib("ProjectileSpeed", ProjectileSpeed);
        ProjectileParabolicHeight = root.GetAttrib("ProjectileParabolicHeight", ProjectileParabolicHeight);
        ProjectilePreUpdate = root.GetAttrib("ProjectilePreUpdate", ProjectilePreUpdate);
        HasUINode = root.GetAttrib("HasUINode", HasUINode);
        HideStats = root.GetAttrib("HideStats", HideStats);
        ForceStats = root.GetAttrib("ForceStats", ForceStats);
        MovementSpeed = root.GetAttrib("MovementSpeed", MovementSpeed);
        DefaultMovementSpeedScaling = root.GetAttrib("DefaultMovementSpeedScaling", DefaultMovementSpeedScaling);

        BoredTimeout = root.GetAttrib("BoredTimeout", BoredTimeout);
        BoredTimeoutVariance = root.GetAttrib("BoredTimeoutVariance", BoredTimeoutVariance);

        RandomRotation = root.GetAttrib("RandomRotation", RandomRotation);
        NoRotation = root.GetAttrib("NoRotation", NoRotation);
        // The type of the fallback argument selects which GetAttrib overload parses the attribute
        // text.
        FixedRotation = root.GetAttrib("FixedRotation", FixedRotation);
        CenterOnTile = root.GetAttrib("CenterOnTile", CenterOnTile);
        DeathFX = root.GetAttrib("DeathFX", DeathFX);
        // With a null fallback, a missing attribute leaves this null, which keeps the Init
        // distinction between no sound set and a given one.
        DamageTakenSoundSet = root.GetAttrib("DamageTakenSoundSet", DamageTakenSoundSet);
    }

    /// <summary>
    /// Every property must be listed here; a new one left out would be reset to its type default in
    /// the copy.
    /// </summary>
    public FSimProtoUnitClientInfo DeepCopy()
    {
        return new FSimProtoUnitClientInfo
        {
            GOTreeName = GOTreeName,
            ProjectileGOTree = ProjectileGOTree,
            ProjectileSpeed = ProjectileSpeed,
            ProjectilePreUpdate = ProjectilePreUpdate,
            ProjectileParabolicHeight = ProjectileParabolicHeight,
            HasUINode = HasUINode,
            HideStats = HideStats,
            ForceStats = ForceStats,
            MovementSpeed = MovementSpeed,
            DefaultMovementSpeedScaling = DefaultMovementSpeedScaling,

            BoredTimeout = BoredTimeout,
            BoredTimeoutVariance = BoredTimeoutVariance,

            RandomRotation = RandomRotation,
            NoRotation = NoRotation,
            FixedRotation = FixedRotation,
            CenterOnTile = CenterOnTile,
            DeathFX = DeathFX,
            DamageTakenSoundSet = DamageTakenSoundSet
        };
    }

    /// <summary>
    /// The explicit interface method hands back the typed copy, so interface callers and direct
    /// callers get the same result. The public overload returns the concrete type so direct callers
    /// need no cast.
    /// </summary>
    TangoSim.IClientInfo TangoSim.IClientInfo.DeepCopy()
    {
        return DeepCopy();
    }
    #endregion // IClientInfo implementation
}

/// <summary>
/// Follows the same Init, LoadXml and DeepCopy pattern as the unit class, but holds only five
/// strings.
/// </summary>
public class FSimSpellClientInfo : TangoSim.IClientInfo
{
    public string SpellInvokeSoundSet { get; protected set; }
    public string SpellInvokeSoundSetVO { get; protected set; }
    public string BuffEffect { get; protected set; }
    public string BuffEffectTag { get; protected set; }
    public string CustomProjectile { get; protected set; }

    #region IClientInfo implementation
    /// <summary>
    /// Every value defaults to an empty string, unlike the unit class's null sound set, so after
    /// loading a missing attribute and an empty one look alike.
    /// </summary>
    public void Init()
    {
        SpellInvokeSoundSet = string.Empty;
        SpellInvokeSoundSetVO = string.Empty;
        BuffEffect = string.Empty;
        BuffEffectTag = string.Empty;
        CustomProjectile = string.Empty;
    }
    public void LoadXml(XmlElement root)
    {
        // A null element leaves every current value unchanged, just as in the unit class.
        if (root == null)
        {
            return;
        }

        // These two use XML names that differ from the property names,
        // SpellInvokeSound and SpellInvokeSoundVO.
        SpellInvokeSoundSet = root.GetAttrib("SpellInvokeSound", SpellInvokeSoundSet);
        SpellInvokeSoundSetVO = root.GetAttrib("SpellInvokeSoundVO", SpellInvokeSoundSetVO);
        BuffEffect = root.GetAttrib("BuffEffect", BuffEffect);
        BuffEffectTag = root.GetAttrib("BuffEffectTag", BuffEffectTag);
        CustomProjectile = root.GetAttrib("CustomProjectile", CustomProjectile);
     }

    public FSimSpellClientInfo DeepCopy()
    {
        // All five properties are listed. A property added later but left out of this initializer
        // would be null in the copy rather than an empty string.
        return new FSimSpellClientInfo
        {
            SpellInvokeSoundSet = SpellInvokeSoundSet,
            SpellInvokeSoundSetVO = SpellInvokeSoundSetVO,
            BuffEffect = BuffEffect,
            BuffEffectTag = BuffEffectTag,
            CustomProjectile = CustomProjectile
        };
    }

    TangoSim.IClientInfo TangoSim.IClientInfo.DeepCopy()
    {
        return DeepCopy();
    }
    #endregion // IClientInfo implementation
}
