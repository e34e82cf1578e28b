// Namespaces the social, guild and chat files name in a using but that hold nothing here.
namespace ValterenTangoConversions { }
namespace NetworkingShared { }
namespace TangoMeta.DataBinding { }

namespace PromptManager
{
	/// <summary>
	/// A prompt manager FGuildManager names in two aliases and never calls.
	/// </summary>
	public class FPromptManager
	{
		public enum eType { }
	}
}
