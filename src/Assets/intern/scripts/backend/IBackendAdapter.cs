using System;
using System.Collections.Specialized;
using SimpleJSON;

namespace Assets.intern.scripts.backend{
	/// <summary>
	/// The transport behind Backend: API requests, pulls, push listeners, filters and the server time.
	/// </summary>
	public interface IBackendAdapter
	{
		Action<string> GlobalErrorHandler { set; }

		void RequestAPI(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, Action<string> errorCallback = null);

		void Pull(string module, string action, NameValueCollection requestParams = null, Action<JSONNode> callback = null, string pull = "userkey", Action<string> errorCallback = null);

		void OnId(string eventName, Action<JSONNode> callback, long id, string type = "temporary");

		void On(string eventName, Action<JSONNode> callback, string type = "temporary");

		void Off(string eventName);

		void Off(Action<JSONNode> callback = null);

		void OffType(string type);

		void SendFilters(NameValueCollection filters);

		/// <summary>
		/// Calls back with the server time in milliseconds.
		/// </summary>
		void RequestServerTime(Action<double> callback);

		void Dispose();
	}
}
