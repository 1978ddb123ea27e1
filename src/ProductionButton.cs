/*
 * Instead of sending a request, this button opens the Production view with the building's list of
 * production type ids and hides every building menu. OnAction returns false, so StartTask sends no
 * backend request and adds no loading task. Both active and usable need a non-empty production
 * list, and being usable also needs no production task running.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ProductionButton : TaskBtn {

    public ProductionButton () : base("Production", "production") {
	}
	
	protected override bool CheckActive(Building building) {
		if(building.Data["production"] == null || building.Data["production"].Count <= 0) {
			return false;
		}
		return true;
	}

	protected override bool CheckRequirements(Building building) {
		var b = building.Base;
		if(building.Data["production"] == null || building.Data["production"].Count <= 0 || b.TaskRunning("production")) {
			return false;
		}
		return true;
	}

	protected override bool OnAction(Building building) {
		Root.I.View.Show("Production");
		
		List<int> list = new List<int>();
		foreach(var type in building.Data["production"].Childs) {
					list.Add(type.AsInt);
		}
		// The view is looked up after Show; if none is found, it gets no data.
		var pv = UnityEngine.Object.FindObjectOfType<ProductionView>();
		if(pv != null) {
			pv.SetData(building, list.ToArray());
		}
		
		foreach(BuildingMenu buildingMenu in UnityEngine.Object.FindObjectsOfType<BuildingMenu>()) {
			buildingMenu.Hide();
		}
		return false;
	}

	protected override void Format(Building building) {
		base.Format(building);
		Label.text = Root.I.Dictionary["BuildingMenu.produceBtnLbl"];
	}
}
