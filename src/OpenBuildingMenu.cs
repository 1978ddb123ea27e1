/*
 * On mouse release, opens a BuildingMenu for this building. This happens only if a game action is
 * allowed, no menu already shows this building, the selection manager does not take the click, and
 * the base belongs to the current user.
 */
using UnityEngine;

public class OpenBuildingMenu : MonoBehaviour {
	public Building Building;
	public Base BaseObj;
	
	void OnMouseUp () {
		if(!GameView.RequestGameAction() || Building == null || BaseObj == null) {
			return;
		}
		
		var openMenu = Object.FindObjectOfType<BuildingMenu>();
		if(openMenu != null) {
			if (openMenu.Building == Building)
				return;
		}
		
		if (Root.I.Game.SelelctionManager.RequestAction(BaseObj)) {
			return;
		}
		if (BaseObj.UserId != Root.I.Game.UserManager.UserData.id) {
			return;
		}
		
		Root.I.Game.SelelctionManager.Deselect(null);
		
		BuildingMenu buildingMenu = Helper.Init<BuildingMenu>("BuildingMenu", GameObject.Find("HUD").transform);
		buildingMenu.SetBuilding(this.Building);
	}
}
