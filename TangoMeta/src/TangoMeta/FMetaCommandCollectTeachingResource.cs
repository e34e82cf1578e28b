/*
 * Grants one of the two teaching resources, Gems or Ink, once per player. The type maps to its
 * player flag, the requested quantity must equal the amount in GameVariables.TeachingResources,
 * and that flag must not already be set. The resource change and the flag are then committed
 * together.
 */
namespace TangoMeta
{
	/// <summary>
	/// Hands out the Gems or Ink the random-crafting teaching gives, once each and in the catalogue's amount;
	/// server only, as it grants currency.
	/// </summary>
	public class FMetaCommandCollectTeachingResource : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public ResourceType Type { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandCollectTeachingResource()
		{
		}

		public FMetaCommandCollectTeachingResource(ResourceType type, int quantity)
		{
			Type = type;
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			int quantity;
			// Any other resource type maps to PlayerFlags.None and is refused below.
			PlayerFlags looted = Type == ResourceType.Gems ? PlayerFlags.HasLootedRandomCraftingGems : Type == ResourceType.Ink ? PlayerFlags.HasLootedRandomCraftingInk : PlayerFlags.None;
			// Example: with 50 gems configured, a request for 50 Gems passes and a request for 40
			// is refused.
			if (looted == PlayerFlags.None || !FMeta.GameVariables.TeachingResources.TryGetValue(Type, out quantity) || quantity != Quantity)
				return Result(FMetaCommandValidity.GenericError, "{0} {1} is not a teaching resource", Quantity, Type);
			if (Type == ResourceType.Gems ? playerMeta.HasLootedRandomCraftingGems : playerMeta.HasLootedRandomCraftingInk)
				return Result(FMetaCommandValidity.GenericError, "Teaching {0} already collected", Type);
			// Both changes go into one commit, so the flag is set in the same delta that grants
			// the resource, and a second call is refused by the check above.
			return Success(playerMeta.CommitChanges(
				new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = Type.ToString(), Quantity = Quantity },
				new FMetaChangeFlag { Verb = MetaChangeVerb.Set, Flag = looted }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The type travels as its int value; the casts here and in ChildBinWrite must stay
			// paired.
			Type = (ResourceType)reader.ReadInt();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write((int)Type);
			writer.Write(Quantity);
		}
	}
}
