using UnityEngine;

/// <summary>
/// Gibt die Koordinaten eines Objekts als Text aus 
/// </summary>
public class PositionText : MonoBehaviour {

	/// <summary>
	/// Das zu überwachende Objekt
	/// </summary>
	[SerializeField]
	private Transform position;

	/// <summary>
	/// Textfeld zur Anzeige der Position 
	/// </summary>
	[SerializeField]
	private UnityEngine.UI.Text target;


	
	/// <summary>
	/// Update
	/// </summary>
	void Update () 
	{
		// Textfeld vorhanden?
		if (this.position != null && this.target != null)
		{
			// Shows x and z, and y is ignored. Mathf.Round sends .5 to the even neighbour, so 2.5
			// shows as 2.
			target.text = Mathf.Round(this.position.position.x) + " : " + Mathf.Round(this.position.position.z);
		}
	}
}
