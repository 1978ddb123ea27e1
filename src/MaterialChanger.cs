using UnityEngine;

/// <summary>
/// Ändert das Material 
/// </summary>
public class MaterialChanger : MonoBehaviour {
	
	/// <summary>
	/// Betroffener MeshRenderer 
	/// </summary>
	public MeshRenderer Target;
	
	/// <summary>
	/// Das neue Material 
	/// </summary>
	public Material Material;

	/// <summary>
	/// Material anwenden 
	/// </summary>
	public void Apply()
	{
		// Assigns the first material slot. Target must be set before Apply runs.
		this.Target.material = this.Material;
	}
}
