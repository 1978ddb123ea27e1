using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SimpleJSON;

namespace Assets.intern.scripts.backend{
	/// <summary>
	/// Facade over the adapter that also tracks server time, the userkey and callbacks waiting for
	/// the first connection.
	/// </summary>
	public class Backend
	{

		IBackendAdapter adapter;
		string userkey = string.Empty;

		public Backend ()
		{
			// The adapter starts loading the server config as soon as it is built, and calls
			// handleAdapterReady when it finishes.
			adapter = Application.platform == RuntimePlatform.WebGLPlayer ? new HTML5Adapter(this, handleAdapterReady) : new BestHTTPProBackendAdapter(this, handleAdapterReady);

			ServerConfig.OnReady(() => {
				if(this != null)
					this.timesyncInterval = ServerConfig.TIMESYNC_INTERVAL;
			});
		}

		double timeStartClient = -1;
		double timeStartServer = -1;
		double lastTimeSync = 0;
		/// <summary>
		/// Two minutes in milliseconds, used until ServerConfig supplies its own interval.
		/// </summary>
		double timesyncInterval = 2 * 60 * 1000;
		float requestTime;
		System.Collections.Specialized.NameValueCollection lastFilters = new System.Collections.Specialized.NameValueCollection();
		bool ready;
		bool timeLoading;
		/// <summary>
		/// Server time in seconds, extrapolated from the last sync using the local clock. Reading
		/// it may start a resync once the interval has passed or before the first sync is done.
		/// </summary>
		public double ServerTime
		{
			get
			{
				var newTime = Time.realtimeSinceStartup * 1000.0;
				if((lastTimeSync < newTime - timesyncInterval || !ready) && !timeLoading){
					lastTimeSync = newTime;
					refreshServerTime();
				}
				// Example: a sync at client 10000 ms against server 5000000 ms, read at client
				// 12000 ms, gives (5000000 + 2000) / 1000 = 5002 seconds.
				return (timeStartServer + (newTime - timeStartClient)) / 1000.0;
			}
		}

		/// <summary>
		/// Gets or sets the userkey. 
		/// If the userkey is not set it will check the playerprefs for stored userkeys.
		/// Put your userkey request code after accessing and settig this getter/setter, as the requests will not work without an active userkey. You may use a callback or an event to wait for the userkey.
		/// </summary>
		/// <value>The userkey.</value>
		public string Userkey
		{
			get
			{
				// On first use the key comes from PlayerPrefs, or else the device id, which is
				// then stored and sent as a filter.
				if(userkey == string.Empty)
				{
					if(PlayerPrefs.HasKey("userkey"))
					{
						userkey = PlayerPrefs.GetString("userkey");
					}
					else{
						userkey = DeviceUserkey;
						PlayerPrefs.SetString("userkey", userkey);
						PlayerPrefs.Save();
						lastFilters["userkey"] = userkey;
						SendFilters(lastFilters);
					}
				}
				return userkey;
			}
			set
			{
				PlayerPrefs.SetString("userkey", value);
				PlayerPrefs.Save();
				lastFilters["userkey"] = value;
				SendFilters(lastFilters);
				userkey = value;
			}
		}

		List<Action> readyListener = new List<Action>();

		/// <summary>
		/// Ready listeners run only after the first time sync, so ServerTime is valid when they
		/// run.
		/// </summary>
		private void handleAdapterReady()
		{
			refreshServerTime(() => {
				ready = true;

				lock(readyListener)
				{
					// The list is copied and cleared first so that listeners registering again do
					// not change the list during the loop.
					var listeners = readyListener.ToArray();
					readyListener.Clear();
					foreach(var fn in listeners) fn();
				}
			});
		}

		/// <summary>
		/// Refreshs the server time.
		/// This function will do nothing when there currently is a timerefreshing ongoing.
		/// </summary>
		private void refreshServerTime(Action callback = null){
			if(timeLoading)return;

			var now = Time.realtimeSinceStartup * 1000.0;

			timeLoading = true;

			adapter.RequestServerTime(timeStartServer => {
				// A failed request (NaN) keeps the last sync; the sync that makes the backend ready
				// is asked again, as nothing else would.
				if(double.IsNaN(timeStartServer)){
					timeLoading = false;
					if(callback != null) refreshServerTime(callback);
					return;
				}
				// Takes the midpoint of the round trip as the moment the server read its time.
				// Example: sent at 1000 ms and answered at 1200 ms gives 1100 ms.
				this.timeStartClient = now + (Time.realtimeSinceStartup * 1000.0 - now) / 2;
				this.timeStartServer = timeStartServer;
				this.requestTime = (float)(this.timeStartClient / 1000.0);
				timeLoading = false;

				if(callback != null) callback();
			});
		}

		/// <summary>
		/// The fucntion that gets called when the socket connection was established.
		/// Keeping an eye on inf loops ;)
		/// </summary>
		public void Ready(Action callback)
		{
			// When already ready, the callback runs right away but is still added to the list, so
			// it runs again only if a later ready pass happens.
			if(ready)
				callback();
			lock(readyListener)
				this.readyListener.Add(callback);
		}

		/// <summary>
		/// Converts the time of a serverside timestamp to a clientsie time thats stays up to date.
		/// Only dates from the past are allowed. (time minor or equal to ServerTime)
		/// </summary>
		/// <returns>The clientside timestamp.</returns>
		/// <param name="time">Serverside timestamp.</param>
		public float ToClientTime(double time)
		{
			return (float)(this.requestTime + (time - this.timeStartServer / 1000.0));
		}


		/// <summary>
		/// Requests an api module.action with optional params.
		/// Callbacks can be used to get an answer of the API.
		/// </summary>
		public void RequestAPI(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, Action<string> errorCallback = null){
			// The request key is made from the server time, so requests wait for the first time sync.
			if(!ready) Ready(() => adapter.RequestAPI(module, action, requestParams, callback, errorCallback));
			else adapter.RequestAPI(module, action, requestParams, callback, errorCallback);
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
			// Pull callbacks receive only the "response" entries; the whole reply is also sent to
			// push listeners.
			if(!ready) Ready(() => adapter.Pull(module, action, requestParams, callback, pull, errorCallback));
			else adapter.Pull(module, action, requestParams, callback, pull, errorCallback);
		}
		
		/// <summary>
		/// Listener to a push event of the sockets.
		/// If a event was requested with some event, it will be received here.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="callback">If set to <c>true</c> callback.</param>
		public void On(string eventName, Action<JSONNode> callback, string type = "temporary")
		{
			adapter.On(eventName, callback, type);
		}

		/// <summary>
		/// Attaches a listener for a pusback event and for a certain int.
		/// OBS: intended to be used with WorldX class only.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="id">The id for filtering.</param>
		public void OnId(string eventName, Action<JSONNode> callback, long id, string type = "temporary")
		{
			adapter.OnId(eventName, callback, id, type);
		}
		
		/// <summary>
		/// Remove all event listener callbacks from an event.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		public void Off(string eventName){
			adapter.Off (eventName);
		}
		
		/// <summary>
		/// Removes the specific callback or if no callback all callbacks.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Off(Action<JSONNode> callback = null){
			adapter.Off (callback);
		}
		
		/// <summary>
		/// Removes all event listeners of a type.
		/// "temporary" is usually used for unit events
		/// "permanent" is usually used for event listeners that are kept untill the game is exited.
		/// </summary>
		public void OffType(string type){
			adapter.OffType (type);
		}

		
		/// <summary>
		/// Sends the filters.
		/// The filters are usually userkey, adminkey but can differetiate by game version
		/// </summary>
		/// <param name="filters">Filters.</param>
		public void SendFilters(NameValueCollection filters)
		{
			// The last filters are kept so that the userkey getter can add to them.
			lastFilters = filters;
			adapter.SendFilters(filters);
		}

		public string DeviceUserkey
		{
			get{
				return SystemInfo.deviceUniqueIdentifier;
			}
		}

		/// <summary>
		/// Sets the global error handler.
		/// </summary>
		/// <value>The global error handler.</value>
		public Action<string> GlobalErrorHandler
		{
			set{
				adapter.GlobalErrorHandler = value;
			}
		}

		public void Dispose(){
			adapter.Dispose();
		}
	}
}
