using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NetworkProtocols;

namespace TangoMeta.Messages
{
	public partial class BotNetMessageCarrier
	{
		static Dictionary<uint, Type> sMessageTypes;

		public BotNetMessageCarrier()
		{
		}

		public BotNetMessageCarrier(BotNetMessage message) { Payload = message.SerializeMessage(); }

		/// <summary>The carried message, found by its packet type; null when no message class has that type.</summary>
		public BotNetMessage GetMessage()
		{
			if (sMessageTypes == null)
				sMessageTypes = typeof(BotNetMessage).Assembly.GetTypes()
					.Where(t => typeof(BotNetMessage).IsAssignableFrom(t) && !t.IsAbstract && t.GetField("cPacketType") != null)
					.ToDictionary(t => (uint)t.GetField("cPacketType").GetValue(null));
			Type type;
			if (Payload == null || Payload.Length < 4 || !sMessageTypes.TryGetValue(BitConverter.ToUInt32(Payload, 0), out type))
				return null;
			BotNetMessage message = (BotNetMessage)Activator.CreateInstance(type);
			message.DeserializeMessage(Payload);
			return message;
		}

		public override string ToString() { return "BotNetMessageCarrier " + GetMessage(); }
	}

	/// <summary>The client signs in, or with CanAuthOnly only asks how the sign-in would end.</summary>
	public class FTangoAuthRequest : BaseMessage
	{
		public FTangoAuth Auth { get; set; }
		public bool CanAuthOnly { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Auth = reader.ReadBinaryObject<FTangoAuth>(false);
			CanAuthOnly = reader.ReadBool();
			return true;
		}

		public override void BinWrite(FBinWriter writer)
		{
			writer.Write(Auth);
			writer.Write(CanAuthOnly);
		}
	}

	/// <summary>The server's answer to a sign-in: the session, whose Status says how it went.</summary>
	public class FTangoAuthResult : BaseMessage
	{
		public FTangoSession Session { get; set; }
		public bool CanAuthOnly { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Session = reader.ReadBinaryObject<FTangoSession>(false);
			CanAuthOnly = reader.ReadBool();
			return true;
		}

		public override void BinWrite(FBinWriter writer)
		{
			writer.Write(Session);
			writer.Write(CanAuthOnly);
		}

		public override string ToString() { return "FTangoAuthResult " + Session.Status + " account " + Session.AccountId; }
	}

	/// <summary>The client asks for a nickname; the server answers with a NicknameResult.</summary>
	public class SetNicknameRequest : BaseMessage
	{
		public string Nickname { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Nickname = reader.ReadString();
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(Nickname); }
	}

	public class NicknameResult : BaseMessage
	{
		public FNicknameResultData Result { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Result = reader.ReadBinaryObject<FNicknameResultData>(false);
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(Result); }
	}

	/// <summary>The client signs this device out of its account; the server answers with a LogOutResult.</summary>
	public class LogOutRequest : BaseMessage
	{
		public override bool BinRead(FBinReader reader) { return true; }

		public override void BinWrite(FBinWriter writer) { }
	}

	public class LogOutResult : BaseMessage
	{
		public bool Success { get; set; }

		public override bool BinRead(FBinReader reader)
		{
			Success = reader.ReadBool();
			return true;
		}

		public override void BinWrite(FBinWriter writer) { writer.Write(Success); }
	}
}
