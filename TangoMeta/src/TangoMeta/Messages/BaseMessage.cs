using System;
using System.Collections.Generic;
using System.IO;

namespace TangoMeta
{
	/// <summary>What a meta server offers a client, as bits.</summary>
	[Flags]
	public enum ServerCapabilities { None = 0, RestrictedMetaCommands = 1, BotNetMessages = 2, HackMetaGameList = 4, GameServerCheats = 8 }

	/// <summary>Why the server closes a connection.</summary>
	public enum TangoCloseStatusCode { None, HelloError, BuildMismatch, SessionInvalidated }
}

namespace TangoMeta.Messages
{
	/// <summary>A message between client and meta server: its type's full name, then its own fields.</summary>
	public abstract class BaseMessage : IBinReadWrite
	{
		public abstract bool BinRead(FBinReader reader);

		public abstract void BinWrite(FBinWriter writer);

		public byte[] ToByteArray()
		{
			FBinWriter writer = new FBinWriter();
			FTypedBinary.Write(writer, this);
			return writer.ToArray();
		}

		/// <summary>The message in the data, or null when its type is unknown or the data is cut short.</summary>
		public static BaseMessage BinRead(byte[] data)
		{
			try
			{
				return FTypedBinary.Read<BaseMessage>(new FBinReader(data));
			}
			catch (Exception e) when (e is IOException || e is InvalidDataException)
			{
				return null;
			}
		}

		/// <summary>A count (-1 for null), then each message as ToByteArray writes it.</summary>
		public static void WriteList(FBinWriter writer, List<BaseMessage> messages)
		{
			writer.Write(messages == null ? -1 : messages.Count);
			if (messages != null)
				foreach (BaseMessage message in messages)
					FTypedBinary.Write(writer, message);
		}

		public static List<BaseMessage> ReadList(FBinReader reader)
		{
			int count = reader.ReadInt();
			List<BaseMessage> messages = count < 0 ? null : new List<BaseMessage>();
			for (int i = 0; i < count; ++i)
				messages.Add(FTypedBinary.Read<BaseMessage>(reader));
			return messages;
		}

		public override string ToString() { return GetType().Name; }
	}

	/// <summary>Carries bot-net traffic: one NetworkProtocols message in its own binary form.</summary>
	public partial class BotNetMessageCarrier : BaseMessage
	{
		public byte[] Payload { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Payload = Convert.FromBase64String(reader.ReadString() ?? "");
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(Convert.ToBase64String(Payload ?? new byte[0])); }
	}

	/// <summary>The server's answer to a resume request: whether the session can go on, and the messages it kept for the client.</summary>
	public class SessionStateResult : BaseMessage
	{
		public bool CanResume { get; set; }
		public List<BaseMessage> QueuedMessages { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			CanResume = reader.ReadBool();
			QueuedMessages = ReadList(reader);
			return true;
		}

		public override void BinWrite(FBinWriter writer)
		{
			writer.Write(CanResume);
			WriteList(writer, QueuedMessages);
		}

		public override string ToString() { return "SessionStateResult CanResume=" + CanResume; }
	}

	/// <summary>The client's hello: the build it runs.</summary>
	public class FServerHello : BaseMessage
	{
		public int ClientVersion { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			ClientVersion = reader.ReadInt();
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(ClientVersion); }
	}

	/// <summary>The server's answer to a hello.</summary>
	public class FServerHelloAck : BaseMessage
	{
		public ServerCapabilities Capabilities { get; set; }
		public string ConnectionId { get; set; }
		public AuthSystem AuthSupported { get; set; }
		public string ServerString { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Capabilities = (ServerCapabilities)reader.ReadInt();
			ConnectionId = reader.ReadString();
			AuthSupported = (AuthSystem)reader.ReadUlong();
			ServerString = reader.ReadString();
			return true;
		}

		public override void BinWrite(FBinWriter writer)
		{
			writer.Write((int)Capabilities);
			writer.Write(ConnectionId);
			writer.Write((ulong)AuthSupported);
			writer.Write(ServerString);
		}
	}
}
