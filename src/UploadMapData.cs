using UnityEngine;

/// <summary>
/// A button hook that sends the scene's map objects to the server.
/// </summary>
class UploadMapData : MonoBehaviour{
	#region Callbacks

	public void Upload(){
		Root.I.Game.MapObjectManager.Upload ();
	}

	#endregion
}
