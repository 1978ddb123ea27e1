/*
 * Push adds one "chatentry" prefab instance per received message under MessageContainer, and Send
 * posts the input text to the chat API. OnGUI watches the input's focus: it submits on Return, and
 * while the field is focused it shows the message background and clears the game selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Specialized;

using SimpleJSON;

using Assets.intern.scripts.security;

public class Chat : MonoBehaviour
{
	public InputField InputField;
	public RectTransform MessageContainer;
	public ScrollRect ScrollRect;
	public Image MessageBackground;

	/// <summary>
	/// Starts true so the first unfocused OnGUI pass hides the background.
	/// </summary>
	private bool lastFocus=true;

	public void Push (JSONNode data)
	{
		if (MessageContainer == null)
			return;

		GameObject go = Instantiate<GameObject> (Resources.Load<GameObject> ("chatentry"));
		go.transform.SetParent (MessageContainer.transform);
		go.transform.localScale = Vector3.one;

		ChatEntry chatEntry = go.GetComponent<ChatEntry> ();
		if (chatEntry != null) {
			chatEntry.SetData (data);
		}

		if (ScrollRect != null) {
			Canvas.ForceUpdateCanvases ();
			ScrollRect.velocity = new Vector2 (0f, 100f);
		}
	}

	void OnGUI ()
	{
		if (InputField.isFocused) {
			// Send empties the field, so the non-empty check keeps a held Return from posting the
			// same text again.
			if (InputField.text != string.Empty && Input.GetKey (KeyCode.Return)) {
				Send ();
			}

			if (!lastFocus && MessageBackground != null) {
				MessageBackground.gameObject.SetActive (true);
				Root.I.Game.SelelctionManager.Deselect (null);
			}
		} else {
			if (lastFocus && MessageBackground != null) {
				MessageBackground.gameObject.SetActive (false);
			}
		}
		lastFocus = InputField.isFocused;
	}

	public void Send() {
		// Text shorter than two characters stays in the field and is not sent.
		if (InputField == null || InputField.text.Length < 2)
			return;

		string message = InputField.text;
		InputField.text = string.Empty;
		InputField.Select ();

		NameValueCollection values = new NameValueCollection();
		values.Add ("message", message);
		Root.I.Backend.RequestAPI ("chat", "PushMessage", values, null, null);
	}
}
