/// <summary>How worried the client is about its meta connection, lowest first; Block refuses new commands.</summary>
public enum MetaConcernLevel
{
	OK,
	Startup,
	Concerned,
	/// <summary>The connection is down and being tried again (the Facebook manager's name for Concerned).</summary>
	WaitingReconnect = Concerned,
	Modal,
	Block,
}
