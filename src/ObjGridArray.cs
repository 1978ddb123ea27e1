/*
 * Fills a square of (2*radius+1)² copies of Prefab under Prefab's own parent, spaced by scale on
 * local X/Z, then hides Prefab itself.
 */
using UnityEngine;

/// <summary>
/// Unendliche Felder anzeigen
/// </summary>
public class ObjGridArray : MonoBehaviour {
	public GameObject Prefab;
	public float scale;
	public int radius = 10;
	

	void Start()
	{
		// Fehlerprüfung
		if (Prefab == null)
		{
			return;		
		}
		
		// Prefab Anzeigen
		Prefab.SetActive (true);

		Transform parent = Prefab.transform.parent;

		// Kacheln erstellen
		for(int y = -this.radius; y <= this.radius; y++)
		{
			for(int x = -this.radius; x <= this.radius; x++)
			{
				// Prefab is active here, so each clone stays active after Prefab is hidden.
				GameObject instance = GameObject.Instantiate(Prefab);
				instance.transform.SetParent(parent);
				instance.transform.localScale = Prefab.transform.localScale;
				// With radius 10 and scale 2, local X and Z run from -20 to 20.
				instance.transform.localPosition = new Vector3(x * this.scale, 0, y * this.scale);
			}
		}
		
		// Prefab verstecken
		Prefab.SetActive (false);
	}
}
