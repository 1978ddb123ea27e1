/*
 * Shows the player's home statistics. Load subscribes to the backend's "UserData" messages, and
 * each message rewrites every assigned text field from its "user" and "home" sections. Refresh
 * asks the backend to pull user data and quest ids again.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class HomeView : View {	
	public Text Nick;
	public Text League;
	public Text Map;
	public Text Start;
	public Text MapScore;
	public Text TotalScore;
	public Text WonMaps;
	public Text LooseMaps;

	#region Heritage

	public override void Load() {
		Root.I.Backend.On("UserData", receive, "fixed");
	}

	#endregion
	#region Methods

	private void receive (JSONNode userdata) {
		if (Nick != null) {
			Nick.text = userdata["user"]["username"].Value;
		}
		
		// league
		if (League != null) {
			// Joins the localized label and the league value with a space, so a label "League" and
			// a value 3 give "League 3".
			string leagueLabel = Root.I.Dictionary["HomeScreen.league"];
			League.text = leagueLabel + " " + userdata["home"]["League"].Value;
			
		}
		
		// karte
		if (Map != null) {
			Map.text = userdata["home"]["Map"].Value;
		}
		
		// start
		if (Start != null) {
			Start.text = userdata["home"]["StartMap"].Value;
		}
		
		// karten score
		if (MapScore != null) {
			MapScore.text = Helper.FormatNumber(userdata["home"]["MapScore"].AsDouble);
		}
		
		// total score
		if (TotalScore != null) {
			TotalScore.text = Helper.FormatNumber(userdata["home"]["TotalScore"].AsDouble);
		}
		
		// won maps
		if (WonMaps != null) {
			WonMaps.text = Helper.FormatNumber(userdata["home"]["WonMaps"].AsDouble);
		}
		
		// loose maps
		if (LooseMaps != null) {
			LooseMaps.text = Helper.FormatNumber(userdata["home"]["LooseMaps"].AsDouble);
		}
	}

	public void Refresh() {
		// Neither pull passes a callback of its own.
		Root.I.Backend.Pull("user", "PushUserData", null, null, "userkey", null);
		Root.I.Backend.Pull("quest", "PushUserQuestsIds", null, null, "userkey", null);
	}
	#endregion
}
