/*
 * Tracks how long the loading screen has been visible and tells the hosting web page to show or
 * hide its own loading indicator. After 60 seconds on screen it switches to the Offline view.
 */
using UnityEngine;

public class LoadingView : View {
	private float startTime = -1;

	#region Heritage

	protected override void OnShow() {
		startTime = Time.realtimeSinceStartup;


		try {
			Application.ExternalEval ("if (typeof onUnity3DShowLoadingPlz !== 'undefined'){onUnity3DShowLoadingPlz();}");
		} catch {

		}
	}

	protected override void OnHide() {
		startTime = -1;


		try {
			Application.ExternalEval ("if (typeof onUnity3DHideLoadingPlz !== 'undefined'){onUnity3DHideLoadingPlz();}");
		} catch {

		}
	}

	private void Update() {
		if (startTime >= 0 && startTime < Time.realtimeSinceStartup - 60) {
			startTime = 0;

			Root.I.View.Switch("Offline");
		}
	}

	#endregion
}
