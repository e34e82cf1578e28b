/*
 * Clears the new mark on a list of things the player has seen, skipping those no longer new, and
 * commits the clears as one delta.
 */
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
	/// <summary>The player has seen these things: those still new stop being new.</summary>
	public class FMetaCommandNewThingsClear : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public List<FNewThing> ToClear { get; set; }

		public FMetaCommandNewThingsClear() { ToClear = new List<FNewThing>(); }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Filtering by IsNewThing means a thing that is already cleared yields no change. An
			// empty list commits an empty array.
			return Success(playerMeta.CommitChanges(ToClear.Where(playerMeta.IsNewThing)
				.Select(t => new FMetaChangeNewThing { Verb = MetaChangeVerb.Clear, Category = t.Category, Value = t.Value }).ToArray()));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The format is a count followed by a category int and a value int for each thing,
			// matching ChildBinWrite. The list is replaced, not appended to.
			int count = reader.ReadInt();
			ToClear = new List<FNewThing>();
			for (int i = 0; i < count; ++i)
				ToClear.Add(new FNewThing((NewThingCategory)reader.ReadInt(), reader.ReadInt()));
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(ToClear.Count);
			foreach (FNewThing thing in ToClear)
			{
				writer.Write((int)thing.Category);
				writer.Write(thing.Value);
			}
		}
	}
}
