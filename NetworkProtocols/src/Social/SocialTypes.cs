/// <summary>
/// Whether the guild manager knows the player's guild: Uninitialized until a GetMyGuild reply (and again
/// while one is asked for), then NoGuild or HasGuild.
/// </summary>
public enum GuildManagerState
{
	Uninitialized,
	NoGuild,
	HasGuild
}

/// <summary>
/// What a friendly game request to the meta server came to on the client's side.
/// </summary>
public enum GameServerActionResult
{
	OK,
	NotConnected,
	InvalidState
}
