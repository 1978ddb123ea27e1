/*
 * Scales Target uniformly so it covers this rect. An own size of 1920x1080 over a 1000x1000 target
 * gives scale 1.925 and a size of 1925x1925. It reruns whenever this rect's size changes.
 */
using UnityEngine;

public class ScaleToScreen : MonoBehaviour {
	public RectTransform Target;

	#region Unity Callbacks

	void Start () {
		updateTransform();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	private void OnRectTransformDimensionsChange() {
		updateTransform();
	}
	
	private void updateTransform() {
		var size = (transform as RectTransform).sizeDelta;
		var tsize = Target.sizeDelta;
		
		var scale = Mathf.Max( size.x / tsize.x, size.y / tsize.y ) + 0.005f;
		
		Target.sizeDelta = new Vector2 (tsize.x * scale, tsize.y * scale);
	}
	
	#endregion
}
