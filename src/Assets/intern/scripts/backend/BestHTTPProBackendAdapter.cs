/*
 * Non-WebGL transport for the backend. The base constructor calls LoadBackendConfig, whose
 * comma-separated reply sets the API, time and socket URLs; after that, OnReady opens the
 * Socket.IO connection. On connect the stored filters are sent, and the server's "filterReceived"
 * reply marks the adapter connected, which flushes the queued API requests through SendToApi as
 * HTTP form posts. Packets pushed as "receive" are passed to the shared listener dispatch, and
 * server time is fetched over plain HTTP.
 */
using UnityEngine;
using System;
using System.Collections.Specialized;
using System.Globalization;
using SimpleJSON;
using BestHTTP;
using BestHTTP.SocketIO;
using Assets.intern.scripts.backend;

namespace Assets.intern.scripts.backend{
	class BestHTTPProBackendAdapter : GenericAdapter
	{
		SocketManager socketConnection;

		public BestHTTPProBackendAdapter (Backend backend, Action ready) : base(backend, ready)
		{
		}

		~BestHTTPProBackendAdapter()
		{
			if(socketConnection != null)
				socketConnection.Close();
		}
		
		protected override void OnReady ()
		{
			SocketOptions options = new SocketOptions();
			options.AutoConnect = true;
			// SocketURL is only set once the config has loaded, so this must run from OnReady,
			// which the base class calls inside the config callback.
			this.socketConnection = new SocketManager(new Uri(SocketURL), options);
			
			this.socketConnection.Socket.On(SocketIOEventTypes.Connect, handleConnect);
			this.socketConnection.Socket.On(SocketIOEventTypes.Disconnect, handleDisconnect);
			this.socketConnection.Socket.On("filterReceived", filterReceived);
			this.socketConnection.Socket.On("receive", (socket, packet, args) =>
	           {
					// A Socket.IO event payload is a JSON array with the event name at index 0 and
					// its data at index 1, so only the data is dispatched.
					var packages = JSON.Parse(packet.Payload);
					ReceivePush(packages[1]);
			});
			
			this.socketConnection.Open();
		}
		
		protected override void SendToApi (GenericAdapter.RequestInfo info)
		{
			HTTPRequest req = new HTTPRequest(new Uri(ApiURL), HTTPMethods.Post, (request, response) => {
				// A failed request has no response; its empty body takes the error path, as on the page.
				ReceiveAPIResponse(info, response != null ? response.DataAsText : string.Empty);
			});

			// Each request parameter, including module, action, userkey and apikey added by the
			// base class, becomes one form field.
			foreach(string key in info.requestParams.Keys)
			{
				req.AddField(key, info.requestParams[key]);
			}
			req.Send();
		}
		
		/// <summary>
		/// Sends the filters.
		/// The filters are usually userkey, adminkey but can differetiate by game version
		/// </summary>
		/// <param name="filters">Filters.</param>
		public override void SendFilters(NameValueCollection filters)
		{
			// The base class stores the filters so that handleConnect can send them again after a
			// later connect; until the socket exists, they are only stored.
			base.SendFilters(filters);
			
			if(this.socketConnection != null)
				this.socketConnection.EmitAll("filter", FilterData(filters));
		}
		
		public override void RequestServerTime (Action<double> callback)
		{
			HTTPRequest req = new HTTPRequest(new Uri(TimeURL), HTTPMethods.Post, (request, response) => {
				// The body must be a plain number; a failed request or any other text gives NaN,
				// which the backend takes as a failed sync.
				double time;
				callback(response != null && double.TryParse(response.DataAsText, NumberStyles.Float, CultureInfo.InvariantCulture, out time) ? time : double.NaN);
			});
			
			req.Send();
		}

		protected override void LoadBackendConfig (Action<BackendConfig> callback)
		{
			HTTPRequest req = new HTTPRequest(new Uri(Environment.GetEnvironmentVariable("SERVERINFO_URL") ?? "https://api.game-server.example/serverinfo.php"), HTTPMethods.Post, (request, response) => {
				// Whitespace is stripped and the text is split on commas. For example, "a, b ,c\n"
				// gives a, b and c, which are read in that order as the API, time and socket URLs.
				var split = response.DataAsText.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty).Split(',');
				if(callback != null) callback(new BackendConfig(){ApiURL = split[0], TimeURL = split[1], SocketURL = split[2]});
			});
			
			req.AddField("country", Root.I.LanguageManager.Country);
			req.AddField("language", Root.I.LanguageManager.Language);
			req.AddField("platform", Root.I.Payment.Platform);
			req.AddField("version", 1.ToString());
			
			req.Send();
		}
		
		private void filterReceived(Socket socket, Packet packet, params object[] args)
		{
			// The adapter counts as connected only after the server acknowledges the filters, so
			// queued requests wait for that reply rather than for the raw socket connect.
			NotifyConnect();
		}
		
		private void handleConnect(Socket socket, Packet packet, params object[] args)
		{
			SendFilters();
		}

		private void handleDisconnect(Socket socket, Packet packet, params object[] args)
		{
			NotifyDisconnect();
		}
		
		public override void Dispose ()
		{
			// The socket is closed here only while the adapter is marked connected and the manager
			// reports itself open.
			if(Connected && socketConnection != null && socketConnection.State == SocketManager.States.Open)
				socketConnection.Close();
		}
	}
}
