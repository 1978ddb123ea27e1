using UnityEngine;

/// <summary>
/// Setzt die Position auf einen zufälligen Offset 
/// </summary>
class RandomPosition : MonoBehaviour 
{
	/// <summary>
	/// Kleinste X,Y,Z
	/// </summary>
	[SerializeField]
	private Vector3 min;
	
	/// <summary>
	/// Größte X,Y,Z
	/// </summary>
	[SerializeField]
	private Vector3 max;

	void Start () 
	{
		// Adds to the current local position once. Each axis is drawn independently between min
		// and max.
		this.transform.localPosition += new Vector3(Random.Range(this.min.x, this.max.x), Random.Range(this.min.y, this.max.y), Random.Range(this.min.z, this.max.z));
	}
}
