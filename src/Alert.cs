using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A modal message box. Identical texts are shown only once at a time.
/// </summary>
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

	private static List<string> currentMessages = new List<string>();

	/// <summary>
	/// If this text is already open, the call returns at once and its callback is dropped.
	/// </summary>
	public static void Show(string text, string btnText = "Ok", Action callback = null)
	{
		List<string> list = Alert.currentMessages;
		lock (list)
		{
			if (Alert.currentMessages.Contains(text))
			{
				return;
			}
			Alert.currentMessages.Add(text);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Alert"));
			Alert component = gameObject.GetComponent<Alert>();
			// SetParent keeps world scale by default, so the scale and anchored position are reset
			// to centre the box.
			component.transform.SetParent(GameObject.Find("GlobalGUI").transform);
			component.transform.localScale = Vector3.one;
			((RectTransform)gameObject.transform).anchoredPosition = new Vector2(0f, 0f);
			component.text.text = text;
			component.btnText.text = btnText;
			component.callback = callback;
			component.message = text;
			Alert.active = true;
		}
	}

	public static void ShowTerm(string term)
	{
		Alert.Show(Root.I.Dictionary[term], "Ok", null);
	}

	/// <summary>
	/// The message is cleared before the callback runs, so the callback can show the same text
	/// again.
	/// </summary>
	public void Hide()
	{
		List<string> list = Alert.currentMessages;
		lock (list)
		{
			if (Alert.currentMessages.Contains(this.message))
			{
				Alert.currentMessages.Remove(this.message);
			}
		}
		// Destroy is deferred. Deactivating first keeps FindObjectOfType, which skips inactive
		// objects, from counting this box.
		base.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(base.gameObject);
		Alert.active = (UnityEngine.Object.FindObjectOfType<Alert>() != null);
		if (this.callback != null)
		{
			this.callback();
		}
	}
}
