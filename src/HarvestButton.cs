/*
 * A harvest button that is shown only when harvestDuration is positive and usable only while no
 * harvest task runs on the base. OnAction charges nothing and returns true, so the base class
 * sends the request. The label shows the duration divided by 60, so 300 shows as 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class HarvestButton : TaskBtn {
	[SerializeField] private Transform block;

    public HarvestButton () : base("Harvest", "harvest") {
	}
	
	protected override bool CheckActive(Building building) {
		if(building.Data["harvestDuration"] == null || building.Data["harvestDuration"].AsInt <= 0) {
			return false;
		}
		return true;
	}

	protected override bool CheckRequirements(Building building) {
		var b = building.Base;
		if(building.Data["harvestDuration"] == null || b.TaskRunning("harvest")) {
			return false;
		}
		return true;
	}

	protected override void OnActiveChange(bool active) {
		base.OnActiveChange(active);

		// The optional block is shown and hidden along with the button.
		if(block != null) {
			block.gameObject.SetActive(active);
		}
	}

	protected override bool OnAction(Building building) {
		return true;
	}

	protected override void Format(Building building) {
		base.Format(building);
		Label.text = string.Format(Root.I.Dictionary["BuildingMenu.harvestBtnLbl"], building.Data["harvestDuration"].AsDouble / 60);
	}
}
