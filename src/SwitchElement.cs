using UnityEngine;

/// <summary>
/// Swaps which of two objects is active. If Enable is active in the hierarchy, Disable is turned on
/// and Enable off; otherwise the reverse.
/// </summary>
public class SwitchElement : MonoBehaviour {
	public Transform Enable;
	public Transform Disable;

	public void Switch() {
		bool isEnabled = Enable != null && Enable.gameObject.activeInHierarchy;
		Transform enable = isEnabled ? Disable : Enable;
		Transform disable = isEnabled ? Enable : Disable;

		if (enable != null) {
			enable.gameObject.SetActive (true);
		}

		if(disable != null){
			disable.gameObject.SetActive(false);
		}
	}
}
