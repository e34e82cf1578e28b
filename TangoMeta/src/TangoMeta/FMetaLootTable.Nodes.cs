using System.Collections.Generic;
using System.Linq;
using TangoSim;

namespace TangoMeta
{
	/// <summary>A loot table as a tree: a list drawn from by weight whose leaves are the changes a draw can give.</summary>
	public partial class FMetaLootTable
	{
		/// <summary>
		/// The table's entries as one weighted list; a named card or a resource is a leaf, a card of a rarity is a
		/// list of every deck card of that rarity, each as likely.
		/// </summary>
		public FLootNode<FMetaRequirementData, FMetaChange> Root
		{
			get
			{
				FLootNodeList<FMetaRequirementData, FMetaChange> root = new FLootNodeList<FMetaRequirementData, FMetaChange>();
				foreach (Entry entry in mEntries)
					root.Entries.Add(new FLootNodeListEntryOr<FMetaRequirementData, FMetaChange> { Weight = entry.Weight, Node = EntryNode(entry) });
				return root;
			}
		}

		static FLootNode<FMetaRequirementData, FMetaChange> EntryNode(Entry entry)
		{
			if (entry.Type == "Resource")
				return new FMetaLootNodeString { Result = new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = entry.Name, Quantity = entry.Min } };
			if (entry.Type == "Avatar")
				return new FMetaLootNodeString { Result = new FMetaChangeAvatar { Verb = MetaChangeVerb.Unlock, AvatarName = entry.Name } };
			FLootNodeList<FMetaRequirementData, FMetaChange> list = new FLootNodeList<FMetaRequirementData, FMetaChange>();
			foreach (FSimProtoCard card in entry.Cards().Where(c => c != null))
				list.Entries.Add(new FLootNodeListEntryOr<FMetaRequirementData, FMetaChange> { Weight = 1, Node = new FMetaLootNodeString { Result = new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = card.Name, CardDBID = card.DBID, Quantity = entry.Min } } });
			return list.Entries.Count == 1 ? list.Entries[0].Node : list;
		}

		/// <summary>Rolls the table and adds its loot to the output.</summary>
		public void Evaluate(FMetaRequirementData data, List<FMetaChange> output, FRandom random) { output.AddRange(Roll(random)); }
	}

	/// <summary>A node of a loot tree.</summary>
	public abstract class FLootNode<TData, TResult>
	{
	}

	/// <summary>A node holding a list of entries, each leading to a node.</summary>
	public class FLootNodeList<TData, TResult> : FLootNode<TData, TResult>
	{
		public List<FLootNodeListEntry<TData, TResult>> Entries { get; } = new List<FLootNodeListEntry<TData, TResult>>();
	}

	public class FLootNodeListEntry<TData, TResult>
	{
		public FLootNode<TData, TResult> Node { get; set; }
	}

	/// <summary>An entry drawn instead of its siblings, in proportion to its weight.</summary>
	public class FLootNodeListEntryOr<TData, TResult> : FLootNodeListEntry<TData, TResult>
	{
		public int Weight { get; set; }
	}

	/// <summary>A leaf: the change a loot string names.</summary>
	public class FMetaLootNodeString : FLootNode<FMetaRequirementData, FMetaChange>
	{
		public FMetaChange Result { get; set; }
	}
}
