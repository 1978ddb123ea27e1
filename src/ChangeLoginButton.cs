/*
 * Checks the email, old password and new password fields, then sends all three to the backend's
 * user ChangeLogin call. A localized alert reports rejected input, and another reports the
 * response.
 */
using System.Collections.Specialized;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class ChangeLoginButton : MonoBehaviour
{
    public InputField EmailInput;
    public InputField OldPasswordInput;
    public InputField NewPasswordInput;

    public void Click()
    {
        // A missing field, or any text shorter than two characters, stops here before a request is
        // built.
        if (EmailInput == null || OldPasswordInput == null || NewPasswordInput == null ||
            EmailInput.text.Length < 2 || OldPasswordInput.text.Length < 2 || NewPasswordInput.text.Length < 2)
        {
            Alert.Show(Root.I.Dictionary["Hint.wrongInput"], "Ok", null);
            return;
        }

        NameValueCollection data = new NameValueCollection();
        data.Add("email", EmailInput.text);
        data.Add("oldpassword", OldPasswordInput.text);
        data.Add("newpassword", NewPasswordInput.text);

        Root.I.Backend.Pull("user", "ChangeLogin", data, delegate(JSONNode response)
        {
            Alert.Show(Root.I.Dictionary["SettingScreen.Register.changeLoginDone"], "Ok", null);
        }, "userkey");
    }
}
