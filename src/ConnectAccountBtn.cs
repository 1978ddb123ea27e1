/*
 * Sends an email and password to the backend's user ChangeLogin-style ConnectAccount call only
 * when both fields exist and hold at least two characters. Otherwise it shows the wrong-input
 * hint, and a localized confirmation appears once a response arrives.
 */
using System.Collections.Specialized;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class ConnectAccountBtn : MonoBehaviour
{
    public InputField EmailInput;
    public InputField PasswordInput;

    public void Click()
    {
        if (EmailInput == null || PasswordInput == null || 
            EmailInput.text.Length < 2 || PasswordInput.text.Length < 2)
        {
            Alert.Show(Root.I.Dictionary["Hint.wrongInput"], "Ok", null);
            return;
        }

        NameValueCollection data = new NameValueCollection();
        data.Add("email", EmailInput.text);
        data.Add("password", PasswordInput.text);

        Root.I.Backend.Pull("user", "ConnectAccount", data, delegate(JSONNode response)
        {
            Alert.Show(Root.I.Dictionary["SettingScreen.Register.connectDone"], "Ok", null);
        }, "userkey");
    }
}
