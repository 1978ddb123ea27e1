using UnityEngine;

/// <summary>
/// Exposes the Label text mesh's text as a string property.
/// </summary>
public class Tag : MonoBehaviour {
	public TextMesh Label;

	public string Value {
		get {
			return Label.text;
		}
		set {
			Label.text = value;
		}
	}
}
