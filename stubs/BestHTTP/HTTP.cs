// Replacement for the BestHTTP client's HTTP part: form POSTs over one shared HttpClient, answered on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

namespace BestHTTP
{
	/// <summary>
	/// Only Post is defined in this stub, unlike BestHTTP, which also has Get, Put, Delete and
	/// other methods.
	/// </summary>
	public enum HTTPMethods { Post }

	public delegate void OnRequestFinishedDelegate(HTTPRequest request, HTTPResponse response);

	public class HTTPResponse
	{
		public string DataAsText { get; private set; }
		internal HTTPResponse(string text) { DataAsText = text; }
	}

	public class HTTPRequest
	{
		static readonly HttpClient client = new HttpClient();
		readonly Uri uri;
		readonly HTTPMethods method;
		readonly OnRequestFinishedDelegate callback;
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.method = method;
			this.callback = callback;
		}

		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }

		public HTTPRequest Send()
		{
			Pump.Ensure();
			Run();
			return this;
		}

		async void Run()
		{
			string text = null;
			Exception error = null;
			try
			{
				var msg = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri) { Content = new FormUrlEncodedContent(fields) };
				text = await (await client.SendAsync(msg)).Content.ReadAsStringAsync();
			}
			catch (Exception e) { error = e; }
			Pump.Post(() => {
				if (error != null) Debug.Log("HTTP request to " + uri + " failed: " + error.Message);
				// As in the library, a request that failed on the network has no response.
				if (callback != null) callback(this, error == null ? new HTTPResponse(text) : null);
			});
		}
	}

	// Runs the library's callbacks inside a frame, on the main thread.
	class Pump : MonoBehaviour
	{
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		static Pump instance;

		internal static void Ensure()
		{
			if (instance == null) instance = new GameObject("BestHTTP").AddComponent<Pump>();
		}

		internal static void Post(Action action) { queue.Enqueue(action); }

		void Update()
		{
			Action action;
			while (queue.TryDequeue(out action)) action();
		}
	}
}

namespace BestHTTP.Authentication
{
	/// <summary>
	/// Only Unknown is defined in this stub, unlike BestHTTP, which also has Basic and Digest.
	/// </summary>
	public enum AuthenticationTypes { Unknown }
}
