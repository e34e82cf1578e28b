using System;
using System.Collections.Generic;

/// <summary>What the router says about connecting: all well, down for maintenance, an upgrade needed, or its own message.</summary>
public enum RoutingResultCode { OK, Error, Maintenance, Upgrade, Custom }

/// <summary>
/// The router's word on the meta server: whether the client may connect, and a notice to show. A notice
/// comes in through HandleRouterNotice and is announced with RouterMessageEvent.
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

	public void HandleRouterNotice(RoutingResultCode resultCode, List<CustomMessage> custom, bool canConnect)
	{
		ResultCode = resultCode;
		Custom = custom;
		CanConnect = canConnect;
		if (RouterMessageEvent != null)
			RouterMessageEvent();
	}
}
