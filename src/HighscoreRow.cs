/*
 * Fills one highscore table row. Each assigned text field gets its value, numbers pass through
 * Helper.FormatNumber, and the online flag becomes a localized word.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighscoreRow : MonoBehaviour {
	[SerializeField]
	private Text nick;
	[SerializeField]
	private Text map;
	[SerializeField]
	private Text mapscore;
	[SerializeField]
	private Text wonMaps;
	[SerializeField]
	private Text looseMaps;
	[SerializeField]
	private Text totalScore;
	[SerializeField]
	private Text online;

	/// <summary>
	/// Unassigned fields are skipped, so a row prefab can show any subset of the columns.
	/// </summary>
	public void SetData(string nick, string map, double mapscore, int wonMaps, int looseMaps, double totalScore, bool online) {
		if (this.nick != null) {
			this.nick.text = nick;
		}
		if (this.map != null) {
			this.map.text = map;
		}
		if (this.mapscore != null) {
			this.mapscore.text = Helper.FormatNumber(mapscore);
		}
		if (this.wonMaps != null) {
			this.wonMaps.text = Helper.FormatNumber(wonMaps);
		}
		if (this.looseMaps != null) {
			this.looseMaps.text = Helper.FormatNumber(looseMaps);
		}
		if (this.totalScore != null) {
			this.totalScore.text = Helper.FormatNumber(totalScore);
		}
		if (this.online != null) {
			// The shown text comes from the dictionary entries keyed "true" and "false", not from
			// the raw boolean.
			if (online) {
				this.online.text = Root.I.Dictionary["true"];
			} else {
				this.online.text = Root.I.Dictionary["false"];
			}
		}
	}
}
