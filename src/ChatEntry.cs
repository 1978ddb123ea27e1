/*
 * Shows the "username" and "message" fields of one chat message in whichever of the two labels is
 * assigned.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

public class ChatEntry : MonoBehaviour
{
	public Text Username;
	public Text Message;

	public void SetData(JSONNode data){
		if (Username != null) {
			Username.text = data ["username"].Value;
		}
		if (Message != null) {
			Message.text = data ["message"].Value;
		}
	}
}
