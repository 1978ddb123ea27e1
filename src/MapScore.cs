/*
 * Shows each fraction's battle score from "MapScore" backend messages. Every label is reset to
 * "0", then each listed fraction writes its formatted score to its own label.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

class MapScore : MonoBehaviour {
	[SerializeField]
	private Text[] fractionScore;

	#region Unity Callbacks

	void Awake() {
		Root.I.Backend.On("MapScore", receive, "fixed");
	}



	#endregion

	#region private Methodes

	private void receive(JSONNode data){
		if (data["fractions"] == null) {
			return;		
		}

		// fractionen resetten
		for (int i=0; i<fractionScore.Length; i++) {
			if (fractionScore[i] != null) {
				fractionScore[i].text = "0";
			}
		}


		foreach(JSONNode fraction in data["fractions"].Childs){
			long fractionId = fraction["fractionid"].AsLong;
			double battlescore = fraction["battlescore"].AsDouble;
			
			// Fraction ids are 1-based: id 3 writes fractionScore[2], and ids outside 1..Length
			// are ignored.
			if (fractionId > 0 && fractionId <= fractionScore.Length && fractionScore[fractionId - 1] != null) {
				fractionScore[fractionId - 1].text = Helper.FormatNumber(battlescore);
			}
		}
	}
	#endregion
}
