using UnityEngine;

/// <summary>
/// Texture für die Kamera erstellen 
/// </summary>
public class ScreenRenderTarget : MonoBehaviour {

	new Camera camera;

	int lastScreenW;
	int lastScreenH;

	public RenderTextureFormat Format;

	// Use this for initialization
	void Start () 
	{
		this.camera = this.GetComponent<Camera>();
	}
	

	void refreshTexture()
	{
		// Altes Texture leeren
		if (this.camera.targetTexture != null)
		{
			RenderTexture oldTexture = this.camera.targetTexture;
			// Detached before Release so the camera never holds a released texture.
			this.camera.targetTexture = null;

			oldTexture.Release();
			Destroy(oldTexture);
		}

		// One fifth of the screen with no depth buffer, e.g. 1920x1080 gives 384x216.
		RenderTexture texture = new RenderTexture(Screen.width / 5, Screen.height / 5, 0, this.Format);
		this.camera.targetTexture = texture;
	}

	// Update is called once per frame
	void Update () 
	{
		if (this.lastScreenW != Screen.width || this.lastScreenH != Screen.height)
		{
			this.lastScreenW = Screen.width;
			this.lastScreenH = Screen.height;
			
			refreshTexture();
		}
	}


}
