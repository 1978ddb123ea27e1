using UnityEngine;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using SimpleJSON;
using BestHTTP;
using BestHTTP.SocketIO;
using Assets.lib.ConcurrentQueue;
using Assets.intern.scripts.backend;
using Assets.intern.scripts.security;

/// <summary>
/// Keeps listeners and queues requests until the socket confirms the filters; subclasses supply the
/// transport.
/// </summary>
internal abstract class GenericAdapter : IBackendAdapter
{

	Dictionary<string, List<listener>> listeners = new Dictionary<string, List<listener>>();
	Dictionary<string, Dictionary<long, List<listener>>> idListeners = new Dictionary<string, Dictionary<long, List<listener>>>();
	private NameValueCollection filters;
	private ConcurrentQueue<RequestInfo> requestQue = new ConcurrentQueue<RequestInfo>();

	private bool connected;
	private bool sending;
	private Backend backend;

	private Action<string> gloabalErrorHandler;

	public GenericAdapter (Backend backend, Action ready)
	{
		this.backend = backend;
		// The URLs are empty until this callback runs, and OnReady is called before the ready
		// callback.
		LoadBackendConfig(config => {
			apiUrl = config.ApiURL;
			timeUrl = config.TimeURL;
			socketUrl = config.SocketURL;

			OnReady();
			if(ready != null) ready();
		});
	}

	#region Properties

	public Action<string> GlobalErrorHandler
	{
		set{gloabalErrorHandler = value;}
	}

	public bool Connected
	{
		get{return connected;}
	}

	private string apiUrl;
	public string ApiURL
	{
		get{return apiUrl;}
	}

	private string timeUrl;
	public string TimeURL
	{
		get{return timeUrl;}
	}

	private string socketUrl;
	public string SocketURL
	{
		get{return socketUrl;}
	}

	#endregion


	#region BackendRequests

	protected virtual void OnReady(){}

	/// <summary>
	/// Requests an api module.action with optional params.
	/// Callbacks can be used to get an answer of the API.
	/// </summary>
	public void RequestAPI(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, Action<string> errorCallback = null){

		// Every parameter value, taken in collection order, is hashed with this secret into
		// "apikey", so the server must rebuild the same order.
		List<string> keyParts = new List<string>(){"YOUR_API_SECRET"};


		if(requestParams != null)
			requestParams = new NameValueCollection(requestParams);
		else requestParams = new NameValueCollection();

		requestParams.Set("module", module);
		requestParams.Set("action", action);
		// An explicit userkey is kept; otherwise reading Backend.Userkey may store and send a new
		// one.
		if(requestParams["userkey"] == null) requestParams.Set("userkey", backend.Userkey);

		foreach(string key in requestParams)
		{
			keyParts.Add(requestParams[key]);
		}
		
		requestParams.Set("apikey", Encryption.GetKey(keyParts.ToArray()));

		RequestInfo info = new RequestInfo(){
			requestParams = requestParams,
			callback = callback,
			errorCallback = errorCallback
		};
		// Requests made before the filter confirmation wait in the queue and are sent by
		// NotifyConnect.
		if(connected) SendToApi(info);
		else requestQue.Enqueue(info);
	}

	
	/// <summary>
	/// Executes the pull request at the backend.
	/// The current get data is updated into the model as soon as the response is parsed.
	/// The callback is used if additional executions are needed.
	/// </summary>
	/// <param name="module">The module to request.</param>
	/// <param name="action">The action to request.</param>
	/// <param name="requestParams">Additional request params.</param>
	/// <param name="callback">The callback to execute.the callback will execute the first result element. UpdateData is already called at this point. Forwarding the response to the UpdateData function if is ouput may be redundant.</param>
	/// <param name="pull">Value is the default. This param specifies the pull method. It can be changed to request other parts of the database.</param>
	public void Pull(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, string pull = "userkey", Action<string> errorCallback = null){
		if(requestParams != null)
			requestParams = new NameValueCollection(requestParams);
		else requestParams = new NameValueCollection();

		requestParams.Set("pull", pull);
		
		RequestAPI(module, action, requestParams, response => {
			if(callback != null && response != null && response.Count > 0){
				foreach(var answer in response.Childs)
				{
					if(answer["action"].Value == "response")
					{
						callback(answer);
					}
				}
			}

			// Runs even when no callback was given, so push listeners still see the entries in the
			// pull reply.
			ReceivePush(response);
		}, errorCallback);
		
	}

	#endregion


	#region custom Events

	/// <summary>
	/// Attaches a listener for a pusback event and for a certain int.
	/// OBS: intended to be used with WorldX class only.
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="id">The id for filtering.</param>
	public void OnId(string eventName, Action<JSONNode> callback, long id, string type = "temporary")
	{
		// Both locks are on idListeners; listeners is not locked here.
		lock(idListeners)
		lock(idListeners)
		{
			if(!idListeners.ContainsKey(eventName))
				idListeners.Add(eventName, new Dictionary<long, List<listener>>());
			if(!idListeners[eventName].ContainsKey(id))
				idListeners[eventName].Add(id, new List<listener>());
			idListeners[eventName][id].Add(new listener(){callback = callback, type = type});
		}
	}
	
	/// <summary>
	/// Listener to a push event of the sockets.
	/// If a event was requested with some event, it will be received here.
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="callback">If set to <c>true</c> callback.</param>
	public void On(string eventName, Action<JSONNode> callback, string type = "temporary")
	{
		// Takes both locks in the same order as the other methods, listeners first.
		lock(listeners)
		lock(idListeners)
		{
			if(!listeners.ContainsKey(eventName))
				listeners.Add(eventName, new List<listener>());
			listeners[eventName].Add(new listener(){callback = callback, type = type});
		}
	}

	/// <summary>
	/// Remove all event listener callbacks from an event.
	/// </summary>
	/// <param name="eventName">Event name.</param>
	public void Off(string eventName){
		lock(listeners)
		{
			if(listeners.ContainsKey(eventName))
				listeners.Remove(eventName);
		}
		lock(idListeners)
		{
			if(idListeners.ContainsKey(eventName))
				idListeners.Remove(eventName);
		}
	}

	/// <summary>
	/// Removes the specific callback or if no callback all callbacks.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void Off(Action<JSONNode> callback = null){
		lock(listeners)
		lock(idListeners)
		{
			foreach(var key in listeners.Keys)
			{
				listeners[key].RemoveAll(a => callback == null || a.callback == callback);
			}
			
			foreach(var key in idListeners.Keys)
			{
				foreach(var key2 in idListeners[key].Keys)
				{
					idListeners[key][key2].RemoveAll(a => callback == null || a.callback == callback);
				}
			}
		}
	}

	/// <summary>
	/// Removes all event listeners of a type.
	/// "temporary" is usually used for unit events
	/// "permanent" is usually used for event listeners that are kept untill the game is exited.
	/// </summary>
	public void OffType(string type){
		lock(listeners)
		lock(idListeners)
		{
			foreach(var key in listeners.Keys)
			{
				listeners[key].RemoveAll(a => a.type == type);
			}
			
			foreach(var key in idListeners.Keys)
			{
				foreach(var key2 in idListeners[key].Keys)
				{
					idListeners[key][key2].RemoveAll(a => a.type == type);
				}
			}
		}
	}

	/// <summary>
	/// Receives a api request and notifies the event listeners and the callback
	/// </summary>
	protected void ReceiveAPIResponse(RequestInfo request, string response)
	{
		// Without a callback the reply is not parsed at all, so errors for fire-and-forget
		// requests reach neither errorCallback nor the global handler.
		if(request.callback == null)
		{
			return;
		}
		if(response == null)
			return;
		
		JSONNode result = null;
		try{
			result = JSON.Parse(response);
		}
		catch{
			Debug.Log("error in json:"+response);
		}
		
		// A reply without a "success" field counts as a success.
		if(result != null && (result["success"] == null || result["success"].AsBool)){
			request.callback(result);
		}
		else{
			
			// Invalid JSON gives ERROR_INVALID_JSON and a missing errorcode gives "unknown"; both
			// errorCallback and the global handler are called.
			string errorCode = result == null ? "ERROR_INVALID_JSON" : (result["errorcode"] == null ? "unknown" : result["errorcode"].Value);
			if(request.errorCallback != null)
				request.errorCallback(errorCode);

			NotifyError(errorCode);
			if(result != null && result["message"] != null)
				Debug.Log(result["message"].Value);
		}
	}
	
	/// <summary>
	/// Receives a push message and notifies the listeners.
	/// </summary>
	protected void ReceivePush(JSONNode packages)
	{
		lock(listeners)
		lock(idListeners)
		{
			if(packages != null && packages.Count > 0)
			{
				foreach(var package in packages.Childs)
				{
					if(package != null && package["action"] != null)
					{
						var action = package["action"].Value;
						// "response" entries are skipped because they belong to Pull callbacks.
						if(listeners.ContainsKey(action) && action != "response"){
							// Iterates a copy so a callback can add or remove listeners of the
							// same event; an exception in one callback is logged and the next one
							// still runs.
							foreach(var listener in listeners[action].ToArray())
							{
								if(listener.callback != null)
								{
									try{
										listener.callback(package);
									}
									catch(Exception ex){
										Debug.LogError(ex);
									}
								}
							}
						}
						
						if(action != "response" && package["id"] != null && idListeners.ContainsKey(action) && idListeners[action].ContainsKey(package["id"].AsLong))
						{
							// Id-matched listeners are called in addition to the plain listeners
							// for the same action, from a copy as above.
							foreach(var listener in idListeners[action][package["id"].AsLong].ToArray()){
								if(listener.callback != null)
								{
									try{
										listener.callback(package);
									}
									catch(Exception ex){
										Debug.LogError(ex);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends the filters.
	/// The filters are usually userkey, adminkey but can differetiate by game version
	/// </summary>
	/// <param name="filters">Filters.</param>
	public virtual void SendFilters(NameValueCollection filters)
	{
		this.filters = filters;
	}

	public void SendFilters()
	{
		SendFilters(this.filters);
	}


	protected void NotifyConnect()
	{
		connected = true;
		// The sending flag stops a nested call from draining the queue again.
		if(!sending)
		{
			sending = true;
			while(requestQue.Count > 0){
				SendToApi(requestQue.Dequeue());
			}
		}
		sending = false;
	}
	
	protected void NotifyDisconnect()
	{
		connected = false;
	}

	public void NotifyError(string code)
	{
		if(gloabalErrorHandler != null)
			gloabalErrorHandler(code);
	}

	/// <summary>
	/// Creates a json string of the client filters.
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="filters">Filters.</param>
	protected string FilterData(NameValueCollection filters)
	{
		// The userkey is always written first; a "userkey" filter appears again as a second key.
		string json = "{\"userkey\":\""+this.backend.Userkey+"\"";
		
		if(filters != null && filters.Keys.Count > 0 )
		{
			foreach(string key in filters.Keys)
			{
				double i;
				// Numeric values are written without quotes. Values are not escaped, so quotes
				// inside a value break the JSON.
				if(double.TryParse(filters[key], out i)){
					json += ",\""+key+"\":"+filters[key];
				}
				else
				{
					json += ",\""+key+"\":\""+filters[key]+"\"";
				}
			}
		}
		
		return json + "}";
	}

	/// <summary>
	/// Request the current server time in milliseconds.
	/// </summary>
	public abstract void RequestServerTime(Action<double> callback);

	public virtual void Dispose ()
	{
		// Only the plain listeners are cleared; id listeners and the request queue remain.
		lock(listeners)
		{
			listeners.Clear();
		}
	}

	#endregion


	#region private methods

	protected abstract void SendToApi(RequestInfo info);

	protected class RequestInfo{
		public NameValueCollection requestParams;
		public Action<JSONNode> callback;
		public Action<string> errorCallback;
	}

	protected abstract void LoadBackendConfig(Action<BackendConfig> callback);

	class listener{
		public Action<JSONNode> callback;
		public string type;
	}

	#endregion
}
