using System.Xml;

namespace TangoSim
{
	/// <summary>Client-side data that a sim proto carries for the visualizer (art, sounds, effects).</summary>
	public interface IClientInfo
	{
		/// <summary>Sets the defaults; LoadXml then overrides what the element gives.</summary>
		void Init();
		void LoadXml(XmlElement root);
		IClientInfo DeepCopy();
	}
}
