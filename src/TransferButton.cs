/*
 * A button that is shown when transferAmount is positive. It is usable when there is enough of the
 * resource named by transferRes to cover transferAmount, and OnAction pays that amount before the
 * request. It shows the amount given and transferValue received, and both turn red when
 * requirements fail.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransferButton : TaskBtn {
	[SerializeField] private Text FromValue;
	[SerializeField] private Text ToValue;

    public TransferButton () : base("Transfer", "transfer") {
	}

	protected override bool CheckActive(Building building) {
		if(building.Data["transferAmount"] == null || building.Data["transferAmount"].AsInt <= 0) {
			return false;
		}
		return true;
	}

	protected override bool CheckRequirements(Building building) {
		if(building.Data["transferAmount"] == null || !Root.I.Game.ResourceManager.Check(building.Data["transferRes"].Value, building.Data["transferAmount"].AsDouble)) {
			return false;
		}
		return true;
	}

	protected override bool OnAction(Building building) {
		base.OnAction(building);
		return Root.I.Game.ResourceManager.Pay(building.Data["transferRes"].Value, building.Data["transferAmount"].AsDouble);
	}

	protected override void Format(Building building) {
		base.Format(building);
		// Resets to white because Disable may have turned them red on an earlier SetBuilding.
		FromValue.color = Color.white;
		ToValue.color = Color.white;
				
		FromValue.text = Helper.FormatNumber(building.Data["transferAmount"].AsDouble);
		ToValue.text = Helper.FormatNumber(building.Data["transferValue"].AsDouble);
	}

	protected override void Disable() {
		base.Disable();
		FromValue.color = Color.red;
		ToValue.color = Color.red;
	}
}
