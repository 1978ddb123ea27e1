/*
 * Creates a user tied to this device from a username alone. Click checks the name and the device
 * key with CheckRegisterInput, then register sends CreateUser and loads the returned map.
 */
using Assets.intern.scripts.backend;
using SimpleJSON;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class SigninButton : MonoBehaviour
{
	public InputField UsernameInput;

	public void Click()
	{
		if (this.UsernameInput == null)
		{
			Alert.Show(Root.I.Dictionary["Hint.wrongInput"], "Ok", null);
			return;
		}
		string username = this.UsernameInput.text;
		Root.I.Backend.RequestAPI("user", "CheckRegisterInput", new NameValueCollection
		{
			{
				"username",
				username
			},
			{
				"userkey",
				Root.I.Backend.DeviceUserkey
			}
		}, delegate(JSONNode response)
		{
			if (!response["ValidUsername"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.invalidUsername"], "Ok", null);
				return;
			}
			if (response["UsernameExists"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.usernameExists"], "Ok", null);
				return;
			}
			// If the server already knows the device key, creation stops here: the hint is shown
			// and Userkey is set to "-".
			if (response["UserkeyExists"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.userExists"], "Ok", null);
				Root.I.Backend.Userkey = "-";
				return;
			}
			this.register(username);
		}, null);
	}

	private void register(string username)
	{
		// Userkey is set to the device key before the request, the same key that is sent in the
		// parameters.
		Root.I.Backend.Userkey = Root.I.Backend.DeviceUserkey;
		Root.I.View.Switch("Loading");
		Root.I.Backend.Pull("user", "CreateUser", new NameValueCollection
		{
			{
				"username",
				username
			},
			{
				"userkey",
				Root.I.Backend.DeviceUserkey
			}
		}, delegate(JSONNode response)
		{
			Root.I.View.Get<WelcomeView>().ShowIntro();
			Root.I.Game.Load(response["mapid"].AsLong);
		}, "userkey", delegate(string code)
		{
			// Any failure code sends the player back to Welcome.
			Root.I.View.Switch("Welcome");
		});
	}
}
