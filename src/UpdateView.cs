/*
 * Once the server config is ready, switches to the Update view if LAST_CLIENT_VERSION is above 1;
 * OpenUpdatePage opens the Android update link.
 */
using UnityEngine;

internal class UpdateView : View
{
	public UpdateView()
	{
	}

	public override void Load()
	{
		base.Load();
		ServerConfig.OnReady(delegate
		{
			if (this != null && 1 < ServerConfig.LAST_CLIENT_VERSION)
			{
				Root.I.View.Switch("Update");
			}
		});
	}

	public void OpenUpdatePage()
	{
		Helper.OpenURL(ServerConfig.UPDATE_LINK_ANDROID);
	}
}
