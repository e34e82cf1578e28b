namespace TangoMeta.Messages
{
	/// <summary>The client sends a batch of commands for the server to run.</summary>
	public class MetaBatchMessage : BaseMessage
	{
		public FMetaCommandBatch Batch { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Batch = reader.ReadBinaryObject<FMetaCommandBatch>(false);
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(Batch); }

		public override string ToString() { return "MetaBatchMessage Id=" + Batch.Id + " CommandCount=" + Batch.CommandCount; }
	}

	/// <summary>The server answers a batch with its results.</summary>
	public class MetaBatchResultMessage : BaseMessage
	{
		public FMetaCommandBatchResult BatchResult { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			BatchResult = reader.ReadBinaryObject<FMetaCommandBatchResult>(false);
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(BatchResult); }

		public override string ToString() { return "MetaBatchResultMessage BatchId=" + BatchResult.BatchId; }
	}

	/// <summary>A reconnecting client asks whether its session goes on, naming the last batch it saw answered.</summary>
	public class SessionStateRequest : BaseMessage
	{
		public int LastSuccessfulBatchId { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			LastSuccessfulBatchId = reader.ReadInt();
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(LastSuccessfulBatchId); }
	}
}
