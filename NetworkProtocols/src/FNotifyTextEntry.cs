/// <summary>
/// Holds one message's text, ID, error and history flags, and a timeout range; the only constructor
/// sets all six fields, replacing their defaults.
/// </summary>
public class FNotifyTextEntry
{
	public int ID = -1;
	public string Text = string.Empty;
	public bool IsError = false;
	public bool AddToHistory = false;
	public float MinTimeout = 0;
	public float MaxTimeout = 0;

	public FNotifyTextEntry(int id, string text, bool isError, bool addToHistory, float minTimeout, float maxTimeout)
	{
		ID = id;
		Text = text;
		IsError = isError;
		AddToHistory = addToHistory;
		MinTimeout = minTimeout;
		MaxTimeout = maxTimeout;
	}
}
