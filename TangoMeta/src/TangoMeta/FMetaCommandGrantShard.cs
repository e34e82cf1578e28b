/*
 * Grants Quantity more shards of the card named by ShardName after checking that such a card proto
 * exists. The new total is sent as an Ensure change and the profile is saved.
 */
using TangoSim;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives shards of a card; the delta ensures the new count.</summary>
	public class FMetaCommandGrantShard : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string ShardName { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandGrantShard()
		{
		}

		public FMetaCommandGrantShard(string shardName, int quantity)
		{
			ShardName = shardName;
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Shards are keyed by card name, so the name must match a card proto. Otherwise
			// InvalidCard returns before any change.
			if (FSimProtoCardManager.GetProtoCard(ShardName) == null)
				return Result(FMetaCommandValidity.InvalidCard, "Shard '{0}' is of no card", ShardName);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			int owned;
			// With no entry, owned stays 0. With 8 owned and Quantity 2, the change ensures 10.
			playerMeta.Shards.TryGetValue(ShardName, out owned);
			playerMeta.ApplyChange(new FMetaChangeShard { Verb = MetaChangeVerb.Ensure, ShardName = ShardName, Quantity = owned + Quantity }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			ShardName = reader.ReadNullableString();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(ShardName);
			writer.Write(Quantity);
		}
	}
}
