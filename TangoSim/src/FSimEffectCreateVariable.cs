/*
 * Creates a trigger variable when the effect is applied, with its value resolved from text at that
 * time, and refuses to replace one that already exists.
 */
using BXPCore;
using TangoSim;

namespace TangoSim
{
//=============================================================================
// class FSimEffectCreateVariable
//=============================================================================
public class FSimEffectCreateVariable : FSimEffect
{
    public string VariableName { get; protected set; }
    /// <summary>
    /// Text resolved through GetValueAsInt at apply time, not when it is loaded.
    /// </summary>
    public string VariableValue { get; protected set; }

    public override string ToString()
    {
        return "CreateVariable: " +
            "Variable=" + VariableName +
            ", Value=" + VariableValue +
            ", " + base.ToString();
    }

    public override void Init()
    {
        base.Init();
        VariableName = "";
        VariableValue = "";
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;
        VariableName = root.GetAttrib("Variable", VariableName);
        VariableValue = root.GetAttrib("Value", VariableValue);
        return true;
    }

    protected override void DeepCopyData(FSimEffect effect)
    {
        base.DeepCopyData(effect);
        FSimEffectCreateVariable e = (FSimEffectCreateVariable)effect;
        e.VariableName = VariableName;
        e.VariableValue = VariableValue;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(VariableName);
        writer.Write(VariableValue);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        VariableName = reader.ReadString();
        VariableValue = reader.ReadString();
    }

    public override bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms)
    {
        // Every failure path returns false, and all but a missing trigger set also log a warning,
        // leaving any existing variable untouched.
        if (simWorld.Triggers == null)
            return false;
        var v = simWorld.Triggers.GetVariable(VariableName);
        if (v != null)
        {
            FSim.Warning("CreateVariable: '" + VariableName + "' is already defined.");
            return false;
        }
        var b = true;
        // An unresolvable value aborts before anything is created.
        var val = GetValueAsInt(simWorld, parms, VariableValue, FSimID.Invalid, out b);
        if (b == false)
        {
            FSim.Warning("CreateVariable: '" + VariableName + "' of Value '" + VariableValue + "', value is invalid. Creation failed.");
            return false;
        }
        // Reached only when the name was not found above, so this creates a new variable rather
        // than reusing one.
        var v2 = simWorld.Triggers.GetOrCreateVariable(VariableName);
        if (v2 == null)
        {
            FSim.Warning("CreateVariable: '" + VariableName + "' creation failed.");
            return false;
        }
        v2.SetValue(val);
        return true;
    }
}

} // namespace TangoSim
