/*
 * A button that is shown when the summed increaseCosts are above zero. It is usable only when no
 * build task is running and resources cover the costs once. OnAction pays first, and a failed Pay
 * stops the request. The label shows the largest single cost.
 */
using UnityEngine.UI;
using UnityEngine;

public class IncreaseButton : TaskBtn {
	[SerializeField] private ResourceIcon costsIcon;

    public IncreaseButton () : base("Increase", "build") {
	}
	
	protected override bool CheckActive(Building building) {
		if(building.Data["increaseCosts"] == null || Root.I.Game.ResourceManager.Sum(building.Data["increaseCosts"]) <= 0) {
			return false;
		}
		return true;
	}

	protected override bool CheckRequirements(Building building) {
		var b = building.Base;
		if(building.Data["increaseCosts"] == null || b.TaskRunning("build") || !Root.I.Game.ResourceManager.Check(building.Data["increaseCosts"], 1)) {
			return false;
		}
		return true;
	}

	protected override bool OnAction(Building building) {
		base.OnAction(building);
		return Root.I.Game.ResourceManager.Pay(building.Data["increaseCosts"]);
	}

	protected override void Format(Building building) {
		base.Format(building);

		var costs = building.Data["increaseCosts"];
		var max = Root.I.Game.ResourceManager.Max(costs);
		Label.text = string.Format(Root.I.Dictionary["BuildingMenu.increaseBtnLbl"], Helper.FormatNumber(max));
		costsIcon.SetResource(costs);
	}
}
