/// <summary>
/// A tip with a numeric ID, name and details; Initialize resets the name and details to empty.
/// </summary>
public class FTip
{
	public int ID { get; set; }
	public string Name { get; set; }
	public string Details { get; set; }

	public FTip(int id)	{
		Initialize(id);
	}
	
	public void Initialize(int id)	{
		ID = id;
		Name = string.Empty;
		Details = string.Empty;
	}
}
