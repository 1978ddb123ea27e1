/*
 * Moves the target on the ground plane each frame by the horizontal and vertical input axes,
 * except while a text field has focus.
 */
using UnityEngine;

public class MoveWithInput : MonoBehaviour {
	[SerializeField]
	private Transform target;
	[SerializeField]
	private float speedScale;

	void Update () {
		if (target != null) {
			Vector3 dir = new Vector3(Input.GetAxis ("Horizontal") * speedScale, 0, Input.GetAxis ("Vertical") * speedScale);
			
			if(dir.x != 0 || dir.z != 0) {
				if (!Helper.IsInputFieldFocused()){
					target.position += dir;
				}
			}
		}
	}
}
