/*
 * Shows modal alert popups built from the Alert prefab under the GlobalGUI object, at most one per
 * distinct message text. Show records the text in a shared list. Hide removes the text, destroys
 * the popup, refreshes the static active flag and then runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Alert : MonoBehaviour
{
	public Text btnText;

	public Text text;

	private Action callback;

	private string message;

	private static bool active = false;

	public static bool Acitve {
		get { return Alert.active; }
	}

	/// <summary>
	/// Texts of the alerts now on screen. Show ignores a text that is already here, so repeated
	/// identical messages open only one popup.
	/// </summary>
	private static List<string> currentMessages = new List<string>();

	public static void Show(string text, string btnText = "Ok", Action callback = null)
	{
		lock (Alert.currentMessages)
		{
			if (Alert.currentMessages.Contains(text))
			{
				return;
			}
			Alert.currentMessages.Add(text);
			GameObject go = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Alert"));
			Alert alert = go.GetComponent<Alert>();
			alert.transform.SetParent(GameObject.Find("GlobalGUI").transform);
			alert.transform.localScale = Vector3.one;
			((RectTransform)go.transform).anchoredPosition = new Vector2(0f, 0f);
			alert.text.text = text;
			alert.btnText.text = btnText;
			alert.callback = callback;
			alert.message = text;
			Alert.active = true;
		}
	}

	public static void ShowTerm(string term)
	{
		Alert.Show(Root.I.Dictionary[term], "Ok", null);
	}

	public void Hide()
	{
		lock (Alert.currentMessages)
		{
			if (Alert.currentMessages.Contains(this.message))
			{
				Alert.currentMessages.Remove(this.message);
			}
		}
		// Deactivating first matters: Destroy takes effect only at the end of the frame, and
		// FindObjectOfType skips inactive objects, so this popup is not counted on the next line.
		base.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(base.gameObject);
		Alert.active = (UnityEngine.Object.FindObjectOfType<Alert>() != null);
		if (this.callback != null)
		{
			this.callback();
		}
	}
}
