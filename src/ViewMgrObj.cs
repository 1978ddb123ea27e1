/*
 * On Awake, hands its views to the ViewManager and switches to InitialView; on quit, disposes the
 * backend.
 */
using UnityEngine;

public class ViewMgrObj : MonoBehaviour
{
	public View[] Views;

	public string InitialView;

	private void Awake()
	{
		Root.I.View.Load(this.Views);
		Root.I.View.Switch(this.InitialView);
	}

	private void OnApplicationQuit()
	{
		Root.I.Backend.Dispose();
	}
}
