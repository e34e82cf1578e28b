using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoSim;

namespace TangoMeta
{
	/// <summary>One level of a reward card: the requirement whose progress must be complete to collect a copy.</summary>
	public partial class FMetaRewardCardLevel
	{
		public FMetaRequirement Requirement { get; set; }

		/// <summary>False when the player's data is missing; else the progress made and the progress needed.</summary>
		public bool GetProgressInfo(FMetaRequirementData data, out int currentProgress, out int requiredProgress)
		{
			currentProgress = requiredProgress = 0;
			if (!data.HaveAllData)
				return false;
			currentProgress = Requirement.GetProgress(data);
			requiredProgress = Requirement.Value;
			return true;
		}
	}

	/// <summary>A card earned by progress rather than packs: each level collected gives one copy.</summary>
	public partial class FMetaRewardCard
	{
		public string CardName { get; set; }
		public List<FMetaRewardCardLevel> Levels { get; set; }
	}

	/// <summary>The reward cards (RewardCards.xml).</summary>
	public partial class FMetaCardManager
	{
		readonly List<FMetaRewardCard> mRewardCards = new List<FMetaRewardCard>();

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "RewardCard"))
			{
				List<FMetaRewardCardLevel> levels = FMeta.Elements(element, "Level").Select(l => new FMetaRewardCardLevel { Requirement = FMetaRequirement.LoadXml(l) }).ToList();
				if (FSimProtoCardManager.GetProtoCard(element.GetAttrib("Card")) == null || levels.Any(l => l.Requirement == null))
					return false;
				mRewardCards.Add(new FMetaRewardCard { CardName = element.GetAttrib("Card"), Levels = levels, ImportanceLevel = element.GetAttrib("Importance", 0) });
			}
			return true;
		}

		public FMetaRewardCard GetRewardCard(FSimProtoCard card) { return mRewardCards.FirstOrDefault(r => r.CardName == card.Name); }
	}
}
