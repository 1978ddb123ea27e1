// Stand-in for the web page that hosts the WebGL build: its XMLHttpRequest, over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Jint.Native;

namespace GamePage
{
	public class XMLHttpRequest
	{
		static readonly HttpClient client = new HttpClient();
		HttpRequestMessage request;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public int readyState;
		public int status;
		public string responseText = string.Empty;
		public JsValue onload;
		public JsValue onreadystatechange;

		/// <summary>
		/// The asynchronous argument is ignored, so every request runs in the background, unlike a
		/// browser, where false blocks send; readyState also never takes 2 or 3.
		/// </summary>
		public void open(string method, string url, bool asynchronous = true)
		{
			request = new HttpRequestMessage(new HttpMethod(method), url);
			readyState = 1;
		}

		public void setRequestHeader(string name, string value)
		{
			headers[name] = value;
		}

		public void send(string body = null)
		{
			request.Content = new StringContent(body ?? string.Empty);
			foreach (var header in headers)
			{
				if (request.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
				request.Content.Headers.Remove(header.Key);
				request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			Task.Run(receive);
		}

		// A failed request ends with status 0 and no onload, as in a browser.
		async Task receive()
		{
			int code = 0;
			string text = string.Empty;
			try
			{
				using (var response = await client.SendAsync(request))
				{
					code = (int)response.StatusCode;
					text = await response.Content.ReadAsStringAsync();
				}
			}
			catch (Exception)
			{
			}
			Page.Queue.Enqueue(() =>
			{
				readyState = 4;
				status = code;
				responseText = text;
				Page.Call(onreadystatechange, this);
				if (code != 0) Page.Call(onload, this);
			});
		}
	}
}
