using System;
using System.Collections.Generic;
using System.Net.Http;

using Calbezo;

namespace Calbezo
{
	/// <summary>
	/// Sends the parameters set on it to the server and gives back the JSON object of the answer.
	/// The calls are synchronous and never throw: VStoryDownload runs them on worker threads and
	/// retries on null.
	/// </summary>
	public class ApiClient
	{
		private static readonly HttpClient _Http = new HttpClient();
		
		private Dictionary<string, string> _Params = new Dictionary<string, string>();
		private VLog _Log = VLog.Singleton();
		
		private ApiClient()
		{}
		
		public static ApiClient Factory()
		{
			return new ApiClient();
		}
		
		/// <summary>
		/// A value that is not a string (the choices dictionary) is sent as its MiniJson text; null
		/// is sent as an empty value. Setting a key again replaces its value.
		/// </summary>
		public void Set(string key, object value)
		{
			string str = value as string;
			if(str == null && value != null) {
				str = MiniJson.Serialize(value);
			}
			_Params[key] = str ?? "";
		}
		
		/// <summary>
		/// Sends the parameters as the query string. Null when the request fails or the answer is
		/// not a JSON object.
		/// </summary>
		public Dictionary<string, object> RequestByGet(string url)
		{
			string query = string.Empty;
			foreach(KeyValuePair<string, string> p in _Params) {
				query += (query.Length == 0 ? "" : "&") + Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value);
			}
			if(query.Length > 0) {
				url += "?" + query;
			}
			return Request(HttpMethod.Get, url, null);
		}
		
		/// <summary>
		/// Sends the parameters as an application/x-www-form-urlencoded body. Null when the request
		/// fails or the answer is not a JSON object.
		/// </summary>
		public Dictionary<string, object> RequestByPost(string url)
		{
			return Request(HttpMethod.Post, url, new FormUrlEncodedContent(_Params));
		}
		
		private Dictionary<string, object> Request(HttpMethod method, string url, HttpContent content)
		{
			try {
				using(HttpRequestMessage request = new HttpRequestMessage(method, url)) {
					request.Content = content;
					using(HttpResponseMessage response = _Http.Send(request)) {
						if(!response.IsSuccessStatusCode) {
							_Log.Info = "ApiClient: " + (int)response.StatusCode + " " + url;
							return null;
						}
						string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						return MiniJson.Deserialize(body) as Dictionary<string, object>;
					}
				}
			} catch(Exception e) {
				_Log.Info = "ApiClient: " + e.Message + " " + url;
				return null;
			}
		}
	}
}
