/*
 * Registers a new account in two server round trips. Click checks the username and email with
 * CheckRegisterInput, and only when every check passes does register send the Register request and
 * load the returned map.
 */
using Assets.intern.scripts.backend;
using SimpleJSON;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class RegisterButton : MonoBehaviour
{
	public InputField UsernameInput;

	public InputField EmailInput;

	public void Click()
	{
		if (this.UsernameInput == null || this.EmailInput == null)
		{
			Alert.Show(Root.I.Dictionary["Hint.wrongInput"], "Ok", null);
			return;
		}
		string username = this.UsernameInput.text;
		string email = this.EmailInput.text;
		Root.I.Backend.RequestAPI("user", "CheckRegisterInput", new NameValueCollection
		{
			{
				"username",
				username
			},
			{
				"email",
				email
			}
		}, delegate(JSONNode response)
		{
			// The checks run in a fixed order and stop at the first failure, so only one hint
			// appears; an invalid username together with a taken email reports only the username.
			if (!response["ValidUsername"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.invalidUsername"], "Ok", null);
				return;
			}
			if (!response["ValidEmail"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.invalidEmail"], "Ok", null);
				return;
			}
			if (response["UsernameExists"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.usernameExists"], "Ok", null);
				return;
			}
			if (response["EmailExists"].AsBool)
			{
				Alert.Show(Root.I.Dictionary["Hint.emailExists"], "Ok", null);
				return;
			}
			this.register(username, email);
		}, null);
	}

	private void register(string username, string email)
	{
		Root.I.View.Switch("Loading");
		Root.I.Backend.Pull("user", "Register", new NameValueCollection
		{
			{
				"username",
				username
			},
			{
				"email",
				email
			}
		}, delegate(JSONNode response)
		{
			// No userkey is read from this response. A false success flag simply returns to
			// Welcome.
			if (response["success"].AsBool)
			{
				Root.I.View.Get<WelcomeView>().ShowIntro();
				Root.I.Game.Load(response["mapid"].AsLong);
			}
			else
			{
				Root.I.View.Switch("Welcome");
			}
		}, "userkey", null);
	}
}
