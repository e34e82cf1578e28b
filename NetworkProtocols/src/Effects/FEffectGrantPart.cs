using System.Xml;

/// <summary>Grants the named part. Like FEffectUnlockLevel, this client applies nothing and reports false.</summary>
public class FEffectGrantPart : FEffect
{
	public string PartName { get; set; }

	public override bool Apply()
	{
		return false;
	}

	/// <summary>The Name attribute is required.</summary>
	public override bool LoadXml(XmlElement root)
	{
		PartName = root.GetAttrib("Name");
		return PartName != null;
	}
}
