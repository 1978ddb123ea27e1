/*
 * Holds text entries sent by the server under the "Dictionary" event, keyed in lower case so
 * lookups ignore case. Each received batch adds or overwrites entries, marks the dictionary ready
 * and runs every callback registered through OnLoad. Callbacks stay registered, so they run again
 * on each later batch.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

class ServerDictionary
{
	private bool ready = false;
	private Dictionary<string, string> entries = new Dictionary<string, string> ();

	public ServerDictionary ()
	{
		Root.I.Backend.On ("Dictionary", receive, "fixed");
	}

	public bool Ready { get { return ready; } }

	/// <summary>
	/// A missing entry returns the lower-cased name itself, so "Title" with no entry shows "title".
	/// </summary>
	public string this [string name] { 
		get { 
			lock (entries) {
				string _name = name.ToLower ();
				if (entries.ContainsKey (_name)) {
					return entries [_name];
				}
				return _name;
			}
		}
	}

	public bool ContainsKey (string key)
	{
		lock (entries) {
			return entries.ContainsKey (key.ToLower ());
		}
	}

	private void receive (JSONNode data)
	{
		if (data ["entries"] == null || data ["entries"].AsObject == null)
			return;

		foreach (string key in data["entries"].AsObject.Keys) {
			string value = data ["entries"] [key].Value;

			string _key = key.ToLower ();
			if (entries.ContainsKey (_key)) {
				this.entries [_key] = value;
			} else {
				this.entries.Add (_key, value);
			}
		}

		ready = true;

		lock (readyListeners) {
			foreach (System.Action action in readyListeners.ToArray()) {
				action.Invoke ();
			}
		}
	}

	private static List<System.Action> readyListeners = new List<System.Action> ();

	public static void OnLoad (System.Action callback)
	{
		lock (readyListeners) {
			readyListeners.Add (callback);
		}
		// A callback added after loading runs at once and also stays registered for later batches.
		if (Root.I.Dictionary != null && Root.I.Dictionary.Ready) {
			callback.Invoke ();
		}
	}
}
