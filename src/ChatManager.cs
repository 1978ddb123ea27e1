/*
 * Forwards every "chatmessage" server event to each Chat component found in the scene at that
 * moment.
 */
using UnityEngine;
using SimpleJSON;

class ChatManager
{
	public ChatManager ()
	{
		Root.I.Backend.On ("chatmessage", receive, "temporary");
	}

	private void receive (JSONNode data)
	{
		Chat[] chats = GameObject.FindObjectsOfType<Chat> ();
		foreach (Chat chat in chats) {
			chat.Push (data);
		}
	}
}
