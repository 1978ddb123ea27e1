/// <summary>
/// Payment settings of this build. It is the Android build, as RequirePlatform and UpdateView assume,
/// so the platform sent with the server-info request selects ServerConfig's *_ANDROID entries.
/// </summary>
class Payment
{
	public string Platform
	{
		get{return "android";}
	}
}
