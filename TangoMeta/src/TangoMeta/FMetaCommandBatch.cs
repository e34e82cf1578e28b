using System;
using System.Collections.Generic;
using System.IO;

namespace TangoMeta
{
	/// <summary>A command of which a batch keeps only the newest GetLimit(); older ones of its type are dropped when it is queued.</summary>
	public interface IMetaCommandLimitQueued
	{
		int GetLimit();
	}

	/// <summary>Writes an object as its type's full name and then its body, and reads it back as a T.</summary>
	public static class FTypedBinary
	{
		public static void Write(FBinWriter writer, IBinReadWrite value)
		{
			writer.Write(value.GetType().FullName);
			value.BinWrite(writer);
		}

		/// <summary>Only a concrete T of this program is made; any other name is refused.</summary>
		public static T Read<T>(FBinReader reader) where T : class, IBinReadWrite
		{
			string name = reader.ReadString();
			Type type = typeof(T).Assembly.GetType(name ?? "");
			if (type == null || !typeof(T).IsAssignableFrom(type) || type.IsAbstract)
				throw new InvalidDataException("Not a " + typeof(T).Name + ": " + name);
			T value = (T)Activator.CreateInstance(type, true);
			if (!value.BinRead(reader))
				throw new InvalidDataException("Could not read a " + name);
			return value;
		}
	}

	/// <summary>The commands the client queued for one trip to the server, in the order they ran.</summary>
	public class FMetaCommandBatch : IBinReadWrite
	{
		const uint cCurrentBinaryVersion = 0;

		readonly List<FMetaCommand> mCommands = new List<FMetaCommand>();
		bool mImmediateSend;

		/// <summary>Raised once the server's result for the batch has been handled.</summary>
		public event Action PostResult;

		public int Id { get; private set; }
		public DateTime Created { get; private set; }
		/// <summary>When the batch was last sent; MinValue before that.</summary>
		public DateTime Sent { get; private set; }
		public List<FMetaCommand> Commands { get { return mCommands; } }
		public int CommandCount { get { return mCommands.Count; } }
		public TimeSpan Age { get { return DateTime.UtcNow - Created; } }

		public FMetaCommandBatch() { Created = DateTime.UtcNow; }

		public FMetaCommandBatch(int id) : this() { Id = id; }

		public void AddCommand(FMetaCommand command) { mCommands.Add(command); }

		/// <summary>Drops the oldest commands of the type until at most keep of them are left; returns how many went.</summary>
		public int DeleteOldestCommandsOfType(Type type, int keep)
		{
			int excess = mCommands.FindAll(c => c.GetType() == type).Count - Math.Max(0, keep);
			int removed = 0;
			for (int i = 0; i < mCommands.Count && removed < excess; )
				if (mCommands[i].GetType() == type)
				{
					mCommands.RemoveAt(i);
					++removed;
				}
				else
					++i;
			return removed;
		}

		public bool ContainsMasterOnlyCommands() { return mCommands.Exists(c => c.GetExecutionStrategy() == ExecutionStrategy.MasterOnly); }

		public void ForceImmediateSend() { mImmediateSend = true; }

		public bool ImmediateSendRequested() { return mImmediateSend; }

		public void RecordSendTime() { Sent = DateTime.UtcNow; }

		/// <summary>Zero while the batch has not been sent.</summary>
		public TimeSpan GetTimeSinceSend() { return Sent == DateTime.MinValue ? TimeSpan.Zero : DateTime.UtcNow - Sent; }

		public void FirePostResult()
		{
			if (PostResult != null)
				PostResult();
		}

		public bool BinRead(FBinReader reader)
		{
			reader.ReadUInt();
			Id = reader.ReadInt();
			int count = reader.ReadInt();
			mCommands.Clear();
			for (int i = 0; i < count; ++i)
				mCommands.Add(FTypedBinary.Read<FMetaCommand>(reader));
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Id);
			writer.Write(mCommands.Count);
			foreach (FMetaCommand command in mCommands)
				FTypedBinary.Write(writer, command);
		}
	}

	/// <summary>The server's answer to a batch: one result per command, in the batch's order, or the error that stopped it.</summary>
	public class FMetaCommandBatchResult : IBinReadWrite
	{
		const uint cCurrentBinaryVersion = 0;

		public int BatchId { get; set; }
		/// <summary>Why the batch as a whole failed; null when it was run.</summary>
		public string Error { get; set; }
		public List<FMetaCommandResult> CommandResults { get; set; }

		public FMetaCommandBatchResult() { CommandResults = new List<FMetaCommandResult>(); }

		public bool Success() { return Error == null; }

		public bool BinRead(FBinReader reader)
		{
			reader.ReadUInt();
			BatchId = reader.ReadInt();
			Error = reader.ReadNullableString();
			int count = reader.ReadInt();
			CommandResults = new List<FMetaCommandResult>();
			for (int i = 0; i < count; ++i)
				CommandResults.Add(FTypedBinary.Read<FMetaCommandResult>(reader));
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(BatchId);
			writer.WriteNullableString(Error);
			writer.Write(CommandResults.Count);
			foreach (FMetaCommandResult result in CommandResults)
				FTypedBinary.Write(writer, result);
		}
	}
}
