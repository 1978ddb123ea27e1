using UnityEngine;

/// <summary>
/// A click switches fully to ViewName, or shows Enable and hides Disable when both are non-empty,
/// or else toggles ViewName.
/// </summary>
public class SwitchView : MonoBehaviour {
	public string ViewName = string.Empty;
	public bool FullSwitch;
	public string Enable;
	public string Disable;

	public void Click() {
		if (FullSwitch) {
			Root.I.View.Switch (ViewName);
		} else if (Enable != string.Empty && Disable != string.Empty) {
			Root.I.View.Show(Enable);
			Root.I.View.Hide(Disable);
		} else {
			Root.I.View.Toggle(ViewName);
		}
	}
}
