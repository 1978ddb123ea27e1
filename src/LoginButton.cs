/*
 * Logs a user in from the email and password fields, showing the Loading view while the request
 * runs.
 */
using Assets.intern.scripts.backend;
using SimpleJSON;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class LoginButton : MonoBehaviour
{
	public InputField PasswordInput;

	public InputField EmailInput;

	public void Click()
	{
		if (this.EmailInput == null || this.PasswordInput == null)
		{
			Alert.Show(Root.I.Dictionary["Hint.wrongInput"], "Ok", null);
			return;
		}
		string email = this.EmailInput.text;
		string password = this.PasswordInput.text;
		// Userkey holds the device key until the success callback replaces it with the userkey
		// from the response.
		Root.I.Backend.Userkey = Root.I.Backend.DeviceUserkey;
		Root.I.View.Switch("Loading");
		Root.I.Backend.Pull("user", "Login", new NameValueCollection
		{
			{
				"email",
				email
			},
			{
				"password",
				password
			}
		}, delegate(JSONNode response)
		{
			Root.I.View.Get<WelcomeView>().ShowIntro();
			Root.I.Backend.Userkey = response["userkey"].Value;
			Root.I.Game.Load(response["mapid"].AsLong);
		}, "userkey", delegate(string errorcode)
		{
			// Any error code goes back to the Welcome view; no alert is shown here.
			Root.I.View.Switch("Welcome");
		});
	}
}
