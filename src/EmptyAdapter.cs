using UnityEngine;
using System;
using System.Collections.Specialized;
using Assets.intern.scripts.backend;
using SimpleJSON;

/// <summary>
/// Adapter that does nothing: requests never answer and listeners never fire.
/// </summary>
public class EmptyAdapter : IBackendAdapter{
	
	public EmptyAdapter(Backend backend)
	{
	}
	
	public Action<string> GlobalErrorHandler{
		set{
		}
	}
	public void RequestAPI(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, Action<string> errorCallback = null)
	{
	}
	
	public void Pull(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, string pull = "userkey", Action<string> errorCallback = null)
	{
	}

	/// <summary>
	/// Attaches a listener for a pusback event and for a certain int.
	/// OBS: intended to be used with WorldX class only.
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="id">The id for filtering.</param>
	public void OnId(string eventName, Action<JSONNode> callback, long id, string type = "temporary")
	{}
	
	public void On(string eventName, Action<JSONNode> callback, string type = "temporary")
	{}

	
	public void Off(string eventName){}
	
	public void Off(Action<JSONNode> callback = null){}
	
	public void OffType(string type){}

	private void receivePush(JSONNode packages)
	{}

	public void SendFilters(NameValueCollection filters)
	{}
	
	/// <summary>
	/// The callback is never called, so a Backend using this adapter never becomes ready.
	/// </summary>
	public void RequestServerTime(Action<double> callback){}
	
	public void Dispose(){}
}
