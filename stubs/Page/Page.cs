// Stand-in for the web page that hosts the WebGL build: runs what Application.ExternalEval hands it in one Jint engine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using UnityEngine;

namespace GamePage
{
	/// <summary>
	/// All scripts run on the main thread; answers of requests and sockets wait in Queue for the pump's next frame.
	/// </summary>
	public static class Page
	{
		static Engine engine;
		static Thread mainThread;
		static GameObject pump;
		internal static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
		internal static readonly List<PageSocket> Sockets = new List<PageSocket>();

		public static void Attach()
		{
			mainThread = Thread.CurrentThread;
			engine = new Engine();
			engine.SetValue("XMLHttpRequest", typeof(XMLHttpRequest));
			engine.SetValue("SendMessage", new Action<string, string, object>((name, method, value) => GameObject.Find(name).SendMessage(method, value)));
			engine.SetValue("setTimeout", new Action<JsValue, double>((fn, ms) => Task.Delay((int)ms).ContinueWith(t => Queue.Enqueue(() => Call(fn, null)))));
			engine.SetValue("console", new PageConsole());
			engine.SetValue("document", new Document());
			pump = new GameObject("Page");
			pump.AddComponent<PagePump>();
			Host.ExternalEval = Eval;
		}

		public static void Detach()
		{
			Host.ExternalEval = null;
			foreach (var socket in Sockets) socket.close();
			Sockets.Clear();
			Queue.Clear();
			UnityEngine.Object.Destroy(pump);
		}

		// A script handed over from another thread (the adapter's finalizer) waits for the main thread.
		static void Eval(string script)
		{
			if (Thread.CurrentThread != mainThread) Queue.Enqueue(() => Eval(script));
			else Run(() => engine.Execute(script));
		}

		internal static void Call(JsValue fn, object self, params object[] args)
		{
			if (fn is null || !fn.IsCallable()) return;
			Run(() => engine.Invoke(fn, self, args));
		}

		// As in a browser, an error ends the script and goes to the console; the caller never sees it.
		static void Run(Action script)
		{
			try
			{
				script();
			}
			catch (Exception ex)
			{
				Host.Output("Uncaught " + (ex is Jint.Runtime.JavaScriptException ? ex.Message : ex.ToString()));
			}
		}

		internal static JsValue Parse(string json)
		{
			return new JsonParser(engine).Parse(json);
		}

		internal static string Stringify(JsValue value)
		{
			return new JsonSerializer(engine).Serialize(value).ToString();
		}

		internal static void Define(string name, object value)
		{
			engine.SetValue(name, value);
		}
	}

	class PagePump : MonoBehaviour
	{
		void Update()
		{
			Action action;
			while (Page.Queue.TryDequeue(out action)) action();
		}
	}

	public class PageConsole
	{
		public void log(params JsValue[] values)
		{
			Host.Output(string.Join(" ", (object[])values));
		}
	}

	public class Document
	{
		public readonly Head head = new Head();

		public Element createElement(string tagName)
		{
			return new Element();
		}
	}

	public class Head
	{
		// Loading the Socket.IO client script defines io, a frame later as a browser loads it.
		public void appendChild(Element element)
		{
			if (element.src.EndsWith("/socket.io/socket.io.js")) Page.Queue.Enqueue(() => Page.Define("io", new SocketIo()));
		}
	}

	public class Element
	{
		public string src = string.Empty;
	}
}
