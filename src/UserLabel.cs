/*
 * Sets a player label's text and fraction filters, then shows the label only for other players
 * with a nonzero fraction.
 */
using UnityEngine;

public class UserLabel : MonoBehaviour
{
	public TextMesh[] Text = new TextMesh[0];

	public FractionFilter[] Fractions = new FractionFilter[0];

	public void UpdateLabel(long fractionid, long userid, string username)
	{
		foreach (TextMesh textMesh in this.Text)
		{
			textMesh.text = username;
		}
		foreach (FractionFilter fractionFilter in this.Fractions)
		{
			fractionFilter.UpdateFilter(fractionid);
		}
		// Until UserData has loaded, visibility is left unchanged.
		if (Root.I.Game.UserManager.UserData == null)
		{
			return;
		}
		if (fractionid == 0L || userid == Root.I.Game.UserManager.UserData.id)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
	}
}
