// Stand-in for the web page that hosts the WebGL build: the Socket.IO client's io and socket, over the NuGet package SocketIOClient.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Jint;
using Jint.Native;

namespace GamePage
{
	public class SocketIo
	{
		public PageSocket connect(string url)
		{
			return new PageSocket(url);
		}
	}

	public class PageSocket
	{
		readonly SocketIOClient.SocketIO client;

		public PageSocket(string url)
		{
			client = new SocketIOClient.SocketIO(new Uri(url));
			Page.Sockets.Add(this);
			// Connects once the calling script has registered its handlers, as a browser does.
			Page.Queue.Enqueue(() => client.ConnectAsync());
		}

		public void on(string name, JsValue fn)
		{
			if (name == "connect") client.OnConnected += (sender, e) => Page.Queue.Enqueue(() => Page.Call(fn, this));
			else if (name == "disconnect") client.OnDisconnected += (sender, reason) => Page.Queue.Enqueue(() => Page.Call(fn, this, reason));
			else client.On(name, context =>
			{
				// RawText is the event's array: its name, then its arguments.
				string raw = context.RawText;
				Page.Queue.Enqueue(() =>
				{
					var array = Page.Parse(raw).AsArray();
					var args = new object[array.Length - 1];
					for (int i = 0; i < args.Length; i++) args[i] = array[i + 1];
					Page.Call(fn, this, args);
				});
				return Task.CompletedTask;
			});
		}

		public void emit(string name, JsValue data)
		{
			client.EmitAsync(name, new object[] { JsonDocument.Parse(Page.Stringify(data)).RootElement });
		}

		public void close()
		{
			client.DisconnectAsync();
		}
	}
}
