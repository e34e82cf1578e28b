using System;
using System.Collections.Generic;
using TangoMeta.Messages;

/// <summary>What the router says about connecting: all well, down for maintenance, an upgrade needed, or its own message.</summary>
public enum RoutingResultCode { OK, Error, Maintenance, Upgrade, Custom }

/// <summary>
/// The router's word on the meta server: whether the client may connect, and a notice to show. A notice
/// comes from the meta server (RouterNotice) through HandleRouterNotice and is announced with RouterMessageEvent.
/// </summary>
public class FRouterManager
{
	/// <summary>A notice's text in one language.</summary>
	public class CustomMessage
	{
		public string Lang;
		public string Title;
		public string Body;
	}

	public FRouterManager()
	{
		CanConnect = true;
	}

	public event Action RouterMessageEvent;

	public RoutingResultCode ResultCode { get; private set; }
	public List<CustomMessage> Custom { get; private set; }
	public bool CanConnect { get; private set; }

	public void HandleRouterNotice(RouterNotice notice)
	{
		ResultCode = notice.ResultCode;
		Custom = notice.Custom;
		CanConnect = notice.CanConnect;
		if (RouterMessageEvent != null)
			RouterMessageEvent();
	}
}

/// <summary>The router's notice, passed on by the meta server: its result code, whether clients may connect, and its texts by language.</summary>
public class RouterNotice : BaseMessage
{
	public RoutingResultCode ResultCode { get; set; }
	public bool CanConnect { get; set; } = true;
	public List<FRouterManager.CustomMessage> Custom { get; set; } = new List<FRouterManager.CustomMessage>();

	public override bool BinRead(FBinReader reader)
	{
		ResultCode = (RoutingResultCode)reader.ReadInt();
		CanConnect = reader.ReadBool();
		Custom = new List<FRouterManager.CustomMessage>();
		for (int count = reader.ReadInt(); count > 0; count--)
			Custom.Add(new FRouterManager.CustomMessage { Lang = reader.ReadString(), Title = reader.ReadString(), Body = reader.ReadString() });
		return true;
	}

	public override void BinWrite(FBinWriter writer)
	{
		writer.Write((int)ResultCode);
		writer.Write(CanConnect);
		writer.Write(Custom.Count);
		foreach (FRouterManager.CustomMessage message in Custom)
		{
			writer.Write(message.Lang);
			writer.Write(message.Title);
			writer.Write(message.Body);
		}
	}
}
