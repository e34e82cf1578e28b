/// <summary>How worried the client is about its meta connection, lowest first; Block refuses new commands.</summary>
public enum MetaConcernLevel
{
	OK,
	Startup,
	Concerned,
	Modal,
	Block,
}
