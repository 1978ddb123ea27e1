/*
 * Shows the highscore list. Each time the view opens, it shows a loading marker and asks the
 * backend for the highscore, then rebuilds every row from the reply. The first load shows the
 * initial marker, while later loads with rows still present show the other one. The scrollbar
 * position is kept across the rebuild.
 */
using System;
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

public class HighscoreView : View {
	[SerializeField]
	private Transform Content;
	[SerializeField]
	private Text LeagueText;
	[SerializeField]
	private Scrollbar Scrollbar;
	[SerializeField]
	private Transform InitialLoading;
	[SerializeField]
	private Transform Loading;

	#region Heritage

	protected override void OnShow() {
		base.OnShow();

		if (InitialLoading != null) {
			InitialLoading.gameObject.SetActive(Content.childCount <= 0);
		}

		if (Loading != null) {
			Loading.gameObject.SetActive(Content.childCount > 0);
		}

		Root.I.Backend.RequestAPI ("highscore", "LoadHighscore", null, receive);
	}

	#endregion
	#region Methods

	private void receive(JSONNode highscore) {
		// speicher scroll anzeige
		float scrollvalue = 0;
		if (Scrollbar != null) {
			scrollvalue = Scrollbar.value;
		}
		
		// hide loading
		if (InitialLoading != null) {
			InitialLoading.gameObject.SetActive(false);
		}
		
		// hide loading
		if (Loading != null) {
			Loading.gameObject.SetActive(false);
		}

		// clear content
		foreach (Transform t in Content) {
			Destroy(t.gameObject);
		}

		if (LeagueText != null) {
			LeagueText.text = Root.I.Game.UserManager.UserData.league.ToString ();
		}
		
		foreach(JSONNode row in highscore.Childs){
			// Online counts as true only when the field reads "true" in any letter case.
			initRow(row["username"].Value, row["map"].Value, row["mapscore"].AsDouble, row["wonmaps"].AsInt, row["loosemaps"].AsInt, row["totalScore"].AsDouble, row["online"].Value.ToLower() == "true");
		}

		// lade scroll anzeige
		if (Scrollbar != null) {
			Scrollbar.value = scrollvalue;
		}
	}
	
	private void initRow(string nick, string map, double mapscore, int wonMaps, int looseMaps, double totalScore, bool online) {
		HighscoreRow row = Helper.Init<HighscoreRow>("HighscoreRow", Content);
		
		// Helper.Init can return null, and that row is then left out.
		if (row == null)
			return;
		
		// platzierung im parent ui
		row.transform.localScale = Vector3.one;
		
		row.SetData(nick, map, mapscore, wonMaps, looseMaps, totalScore, online);
	}

	#endregion
}
