// Replacement for the BestHTTP client's Socket.IO part, over the SocketIOClient package; callbacks run on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SocketIOClient;

namespace BestHTTP.SocketIO
{
	public enum SocketIOEventTypes { Connect, Disconnect }

	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

	public class Packet
	{
		// The event's JSON array text: the name, then the data, e.g. ["receive",[...]].
		public string Payload { get; private set; }
		internal Packet(string payload) { Payload = payload; }
	}

	public class SocketOptions
	{
		public bool AutoConnect { get; set; }
	}

	public class SocketManager
	{
		public enum States { Initial, Opening, Open, Closed }

		readonly SocketIOClient.SocketIO client;
		public Socket Socket { get; private set; }
		public States State { get; private set; }

		// The uri's path is the Socket.IO path, e.g. http://127.0.0.1:8080/socket.io/
		public SocketManager(Uri uri, SocketOptions options)
		{
			Pump.Ensure();
			Socket = new Socket();
			client = new SocketIOClient.SocketIO(new Uri(uri.GetLeftPart(UriPartial.Authority)), new SocketIOOptions { Path = uri.AbsolutePath.TrimEnd('/') });
			client.OnConnected += (s, e) => { State = States.Open; Socket.Raise("connect", null); };
			client.OnDisconnected += (s, reason) => { State = States.Closed; Socket.Raise("disconnect", null); };
			client.OnAny((name, ctx) => { Socket.Raise(name, ctx.RawText); return Task.CompletedTask; });
			if (options.AutoConnect) Open();
		}

		public void Open()
		{
			if (State != States.Initial) return;
			State = States.Opening;
			_ = client.ConnectAsync();
		}

		public void Close()
		{
			State = States.Closed;
			_ = client.DisconnectAsync();
		}

		// A JSON object text is sent as that object, so the server receives an object.
		public void EmitAll(string eventName, params object[] args)
		{
			_ = client.EmitAsync(eventName, args.Select(a => a is string s && s.StartsWith("{") ? JsonNode.Parse(s) : a).ToArray());
		}
	}

	public class Socket
	{
		readonly Dictionary<string, List<SocketIOCallback>> handlers = new Dictionary<string, List<SocketIOCallback>>();

		public void On(SocketIOEventTypes type, SocketIOCallback callback)
		{
			On(type == SocketIOEventTypes.Connect ? "connect" : "disconnect", callback);
		}

		public void On(string eventName, SocketIOCallback callback)
		{
			if (!handlers.ContainsKey(eventName)) handlers.Add(eventName, new List<SocketIOCallback>());
			handlers[eventName].Add(callback);
		}

		internal void Raise(string eventName, string payload)
		{
			Pump.Post(() => {
				List<SocketIOCallback> list;
				if (handlers.TryGetValue(eventName, out list))
					foreach (var callback in list.ToArray()) callback(this, new Packet(payload));
			});
		}
	}
}
