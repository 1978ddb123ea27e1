/*
 * Shows the maintenance notice. Once the server config is ready, it switches to this view if the
 * maintenance end still lies ahead of server time. It fills the localized description with the end
 * date and reloads the game view once that end has passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaintenanceView : View {
	[SerializeField]
	private Text description;

	#region Heritage

	public override void Load() {
		base.Load();
				

		ServerConfig.OnReady(delegate {
			if (this && ServerConfig.MAINTENANCE_DATE_END > Root.I.Backend.ServerTime) {
				Root.I.View.Switch("Maintenance");
			}
		});
		
		ServerDictionary.OnLoad(describe);
	}

	// A Config push may move the end after the dictionary loaded, so each show reads it again.
	protected override void OnShow() {
		if (Root.I.Dictionary != null && Root.I.Dictionary.Ready) {
			describe();
		}
	}

	private void describe() {
		if (description != null) {
			description.text = string.Format(Root.I.Dictionary["MaintenanceView.description"], Helper.FormatDate(ServerConfig.MAINTENANCE_DATE_END));
		}
	}

	private void Update() {
		if (ServerConfig.MAINTENANCE_DATE_END < Root.I.Backend.ServerTime) {
			Root.I.View.Get<GameView>().Reload();
		}
	}

	#endregion
}
