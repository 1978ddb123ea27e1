using UnityEngine;

/// <summary>
/// Objekt von einem UI Button an und aus schalten 
/// </summary>
public class ToggleObject : MonoBehaviour {
	
	/// <summary>
	/// Das umzuschaltende Objekt 
	/// </summary>
	[SerializeField]
	private GameObject target;
	
	/// <summary>
	/// Status umschalten 
	/// </summary>
	public void Toggle()
	{
		// Fehlerprüfung
		if (this.target == null)
		{
			return;
		}
		
		// Reads activeInHierarchy, so under an inactive parent the target counts as off. Toggle
		// then activates it without making it visible.
		target.SetActive(!target.activeInHierarchy);
	}

	/// <summary>
	/// Setzt den Status auf aktiv/nicht aktiv
	/// </summary>
	public void SetState(bool state)
	{
		// Fehlerprüfung
		if (this.target == null)
		{
			return;
		}
		
		target.SetActive(state);
	}
}
