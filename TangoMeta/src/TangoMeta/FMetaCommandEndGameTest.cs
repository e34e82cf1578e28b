namespace TangoMeta
{
	/// <summary>A game end sent from a test game; it is recorded as FMetaCommandEndGame records one.</summary>
	public class FMetaCommandEndGameTest : FMetaCommandEndGame
	{
	}
}
