using SimpleJSON;

/// <summary>
/// The Welcome screen. After a login, sign-in or registration it opens the intro, the Manual view,
/// over Home once the map is entered; an empty config entry INTRO turns the intro off.
/// </summary>
public class WelcomeView : View {
	private static bool introPending;

	#region Heritage

	/// <summary>
	/// "fixed", so the map load that follows ShowIntro keeps the listener.
	/// </summary>
	public override void Load() {
		base.Load();

		Root.I.Backend.On("UserData", receive, "fixed");
	}

	#endregion
	#region Methods

	public void ShowIntro() {
		introPending = ServerConfig.INTRO != string.Empty;
	}

	/// <summary>
	/// The user data arrives with entering the map; the intro waits until Home is shown.
	/// </summary>
	private void receive(JSONNode data) {
		if (introPending && Root.I.View.IsViewActive("Home")) {
			introPending = false;
			Root.I.View.Show("Manual");
		}
	}

	#endregion
}
