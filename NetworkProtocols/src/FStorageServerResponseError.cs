/// <summary>
/// Holds the status code and message of a storage server error response.
/// </summary>
public class FStorageServerResponseError {
	public int Status { get; set; }
	public string Message { get; set; }

	public FStorageServerResponseError() { }
}
