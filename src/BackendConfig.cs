/// <summary>
/// The backend addresses that the server-info request answers.
/// </summary>
public class BackendConfig
{
	public string ApiURL;
	public string TimeURL;
	public string SocketURL;
}
