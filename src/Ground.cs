/*
 * Turns a click on this ground collider into an action request at the hit point, once the game
 * view allows it. A right-button release over it takes the same path.
 */
using UnityEngine;

public class Ground : MonoBehaviour {
	#region Unity Callbacks
	
	private void OnMouseUp()
	{
		if (!GameView.RequestGameAction ()) {
			return;		
		}

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		
		if (Physics.Raycast(ray, out hit) && hit.collider.gameObject == gameObject) {
			Vector3 position = ray.GetPoint (hit.distance);

			Root.I.Game.SelelctionManager.RequestAction (position, Input.GetMouseButtonUp (1));
		}
	}

	#endregion

	private float lastRightMouse;
	
	void OnMouseOver(){
		if (Input.GetMouseButtonUp (1)) {
			OnMouseUp();
		}
	}
}
