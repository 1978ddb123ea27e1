/*
 * Builds the end-of-map summary from a "MapEnd" backend message. It empties the four containers,
 * then creates a headline, the player's score, one score per fraction and an optional league label
 * from named prefabs, and switches to this view. JoinMap leaves the summary by asking the backend
 * for a map to enter and loading it.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class MapEndView: View {
	public RectTransform Headline;
	public RectTransform UserScoreContainer;
	public RectTransform FractionScoreContianer;
	public RectTransform BottomLabel;

	public override void Load() {
		base.Load();

		Root.I.Backend.On("MapEnd", present, "fixed");
	}

	private void present(JSONNode data) {
		clear(Headline);
		clear(UserScoreContainer);
		clear(FractionScoreContianer);
		clear(BottomLabel);

		// headline
		GameObject headlinepref = null;
		// A winner gets the win headline. Otherwise the prefab is picked by the winning fraction,
		// so winnerFraction 2 loads "MapEndDefeatHeadline_f2".
		if (data["isWinner"] != null && data["isWinner"].AsBool) {
			headlinepref = init("MapEndWinHeadline");
		} else if (data["winnerFraction"] != null ){
			headlinepref = init("MapEndDefeatHeadline_f" + data["winnerFraction"].Value);
		}

		if (headlinepref != null) {
			// Each piece is reparented into its container, pinned to the container's anchor and
			// reset to unit scale.
			headlinepref.transform.SetParent(Headline);
			(headlinepref.transform as RectTransform).anchoredPosition = Vector2.zero;
			headlinepref.transform.localScale = Vector3.one;
		}

		// user score
		if (data ["score"] != null) {
			GameObject scorepref = init ("MapEndUserScore");
			scorepref.transform.Find ("value").GetComponent<Text> ().text = Helper.FormatNumber (data ["score"].AsDouble);

			scorepref.transform.SetParent (UserScoreContainer);
			(scorepref.transform as RectTransform).anchoredPosition = Vector2.zero;
			scorepref.transform.localScale = Vector3.one;
		}

		// fraction score
		if (data["fractionScore"] != null) {
			JSONClass fractioScore = data["fractionScore"].AsObject;

			// Creates one prefab per key of fractionScore, named by fraction id and showing that
			// fraction's formatted score.
			foreach (string fractionid in fractioScore.Keys) {
				GameObject fractionScorePref = init("MapEndFractionScore_f" + fractionid);
				fractionScorePref.transform.Find("value").GetComponent<Text>().text = Helper.FormatNumber(fractioScore[fractionid].AsDouble);

				fractionScorePref.transform.SetParent(FractionScoreContianer);
				(fractionScorePref.transform as RectTransform).anchoredPosition = Vector2.zero;
				fractionScorePref.transform.localScale = Vector3.one;
			}
		}

		// inc league
		if (data["isWinner"] != null && data["isWinner"].AsBool && data["league"] != null) {
			GameObject incLeaguePref = init("MapEndIncreaseLeagueLabel");
			Text txt = incLeaguePref.transform.GetComponent<Text>();
			// The prefab's own text is the format string, so its {0} receives the league number.
			txt.text = string.Format(txt.text, data["league"].AsInt);

			incLeaguePref.transform.SetParent(BottomLabel);
			(incLeaguePref.transform as RectTransform).anchoredPosition = Vector2.zero;
			incLeaguePref.transform.localScale = Vector3.one;
		}
	                                                                                                               
		Root.I.View.Switch ("MapEnd");
	}

	private GameObject init(string prefab) {
		// score pref init
		GameObject instance = Helper.Init(prefab);

		if (instance != null) {
			instance.transform.localScale = Vector3.one;
		}

		return instance;
	}

	private void clear(Transform parent) {
		// Unity destroys these children at the end of the frame, not at once.
		foreach (Transform child in parent) {
			Destroy(child.gameObject);			
		}
	}

	public void JoinMap () {
		// Loading is shown before the request, so it stays visible while waiting for the map id.
		Root.I.View.Switch ("Loading");
		Root.I.Backend.RequestAPI ("map", "Enter", null, delegate(JSONNode response) {
			Root.I.Game.Load(response["mapid"].AsLong);
		});
	}
}
