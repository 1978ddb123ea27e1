/*
 * A paid harvest button that is shown when premiumHarvestCost exists. It also needs
 * harvestDuration and enough resources to pay the cost once. It shares the "harvest" task type, so
 * a running harvest blocks it. OnAction pays before the request is sent.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PremiumHarvestButton : TaskBtn {

    public PremiumHarvestButton () : base("PremiumHarvest", "harvest") {
	}

	protected override bool CheckActive(Building building) {
		if(building.Data["premiumHarvestCost"] == null) {
			return false;
		}
		return true;
	}

	protected override bool CheckRequirements(Building building) {
		var b = building.Base;
		if(building.Data["harvestDuration"] == null || building.Data["premiumHarvestCost"] == null || b.TaskRunning("harvest") || !Root.I.Game.ResourceManager.Check(building.Data["premiumHarvestCost"], 1)) {
			return false;
		}
		return true;
	}

	protected override bool OnAction(Building building) {
		base.OnAction(building);
		return Root.I.Game.ResourceManager.Pay(building.Data["premiumHarvestCost"]);
	}


	protected override void Format(Building building) {
		base.Format(building);
		var max = Root.I.Game.ResourceManager.Max(building.Data["premiumHarvestCost"]);
		// The duration is divided by 3600, so 7200 shows as 2, followed by the largest cost.
		Label.text = string.Format(Root.I.Dictionary["BuildingMenu.premiumHarvestBtnLbl"], building.Data["premiumHarvestDuration"].AsDouble / 60.0 / 60, max);
	}
}
