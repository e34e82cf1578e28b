using TangoMeta;

/// <summary>A game added to the player's record.</summary>
public class FMetaChangeGameRecord : FMetaChange { public FGameRecord GameRecord { get; set; } }
