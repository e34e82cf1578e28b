/*
 * Builds effect objects from XML by element name. The static constructor registers each name with
 * its subclass's parameterless constructor, and AllocateForXmlNode invokes it. CreateFromXmlNode
 * then lets the new instance read its own XML.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FEffect {
	static protected Dictionary<string, System.Reflection.ConstructorInfo> mEffectConstructors;
	
	static FEffect() {
		mEffectConstructors = new Dictionary<string, System.Reflection.ConstructorInfo>();
		
		AddConstructorInfo("UnlockLevel", typeof(FEffectUnlockLevel));
		AddConstructorInfo("GrantPart", typeof(FEffectGrantPart));
		AddConstructorInfo("FTUEDone", typeof(FEffectFTUEDone));
	}
	
	static public FEffect AllocateForXmlNode(XmlElement root) {
		string tagName = root.Name;
		if(tagName == null)
			return null;
		
		System.Reflection.ConstructorInfo constructorInfo;
		// Unregistered tag names yield null.
		if( ! mEffectConstructors.TryGetValue(tagName, out constructorInfo))
			return null;
		
		FEffect effect = constructorInfo.Invoke(null) as FEffect;
		return effect;
	}
	
	static public void AddConstructorInfo(string name, System.Type type) {
		// GetConstructor with an empty type array finds only a public parameterless constructor;
		// types without one are silently left unregistered.
		System.Reflection.ConstructorInfo defaultConstructorInfo = type.GetConstructor(new System.Type[0]);
		if(defaultConstructorInfo == null)
			return;
		
		// Registering a name twice throws ArgumentException from Dictionary.Add.
		mEffectConstructors.Add(name, defaultConstructorInfo);
	}
	
	static public FEffect CreateFromXmlNode(XmlElement root) {
		FEffect obj = AllocateForXmlNode(root);
		if(obj == null)
			return null;
		
		bool success = obj.LoadXml(root);
		// An effect whose LoadXml fails is discarded, so callers see null, just as for an unknown
		// tag.
		if(success == false)
			return null;
		
		return obj;
	}

	/// <summary>
	/// The base defaults report success and read nothing.
	/// </summary>
	virtual public bool Apply() {
		return true;
	}
	
	virtual public bool LoadXml(XmlElement root) {
		return true;
	}
}
