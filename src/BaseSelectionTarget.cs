/*
 * Click handler on a base's selection collider. It ignores the click while a building menu is open
 * or the game refuses an action, lets a fleet under the cursor take it, and otherwise selects the
 * linked base.
 */
using UnityEngine;

public class BaseSelectionTarget : MonoBehaviour
{
    [SerializeField]
    private Base baseObj;

    void OnMouseUp()
    {
        if (!GameView.RequestGameAction())
        {
            return;
        }

        var buildingMenu = GameObject.FindObjectOfType<BuildingMenu>();
        if (buildingMenu != null)
        {
            return;
        }

        var hittedFleet = Root.I.Game.FleetManager.RaycastFleet();
        if (hittedFleet != null)
        {
            hittedFleet.HandleUserAction();
            return;
        }
        Root.I.Game.SelelctionManager.RequestAction(baseObj);
    }

}
