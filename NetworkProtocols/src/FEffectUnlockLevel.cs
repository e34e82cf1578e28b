/*
 * Effect registered as UnlockLevel; LoadXml needs a Name attribute, and Apply always reports
 * false.
 */
using System.Xml;

public class FEffectUnlockLevel : FEffect
{
    public string LevelName { get; set; }

    public override bool Apply()
    {
        return false;
    }

    public override bool LoadXml(XmlElement root)
    {
        LevelName = root.GetAttrib("Name");
        if (LevelName == null)
            return false;

        return true;
    }
}
