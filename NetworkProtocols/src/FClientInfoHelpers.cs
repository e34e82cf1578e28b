/*
 * Creates or refreshes the client-side info attached to sim proto units and spells from XML, and
 * reads it back through typed extension methods.
 */
using System.Xml;
using TangoSim;

public static class FClientInfoHelpers
{
    // -----------------------------------------------------------------------------
    public static FSimProtoUnitClientInfo LoadSimProtoUnitClientInfo(XmlElement root, IClientInfo existingClientInfo)
    {
        // An existing object of the right type is reused and loaded in place. Otherwise a new one
        // is created and initialized. A null root returns the object without loading XML.
        FSimProtoUnitClientInfo info = existingClientInfo as FSimProtoUnitClientInfo;
        if (info == null)
        {
            info = new FSimProtoUnitClientInfo();
            info.Init();
        }

        if (root != null)
        {
            info.LoadXml(root);
        }
        return info;
    }

    // -----------------------------------------------------------------------------
    public static FSimProtoUnitClientInfo GetClientInfo(this FSimProtoUnit protoUnit)
    {
        // Returns null when no info is attached or the attached info is another IClientInfo type.
        return protoUnit.ClientInfo as FSimProtoUnitClientInfo;
    }

    // -----------------------------------------------------------------------------
    public static FSimSpellClientInfo LoadSimSpellClientInfo(XmlElement root, IClientInfo existingClientInfo)
    {
        FSimSpellClientInfo info = existingClientInfo as FSimSpellClientInfo;
        if (info == null)
        {
            info = new FSimSpellClientInfo();
            info.Init();
        }

        if (root != null)
        {
            info.LoadXml(root);
        }

        return info;
    }

    // -----------------------------------------------------------------------------
    public static FSimSpellClientInfo GetClientInfo(this FSimSpell simSpell)
    {
        return simSpell.ClientInfo as FSimSpellClientInfo;
    }
}
