/*
 * Sets the attached Text to the dictionary entry for term once the server dictionary has loaded,
 * and again on every later load.
 */
using UnityEngine;
using UnityEngine.UI;

class LocalizeText : MonoBehaviour
{
	[SerializeField]
	private string term;

	void Awake ()
	{
		Text text = GetComponent<Text> ();

		ServerDictionary.OnLoad (delegate {
			text.text = Root.I.Dictionary[term];
		});
	}
}
