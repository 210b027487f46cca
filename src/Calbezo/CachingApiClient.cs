using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

using Calbezo;

namespace Calbezo
{
	/// <summary>
	/// A download cache in one folder. A file is cached under the last segment of its URL, so
	/// ".../script/2/105.dat" becomes "105.dat". Nothing here throws, and every call is safe from
	/// several threads.
	/// </summary>
	public class CachingApiClient
	{
		private static readonly HttpClient _Http = new HttpClient();
		private static Dictionary<string, CachingApiClient> _Clients = new Dictionary<string, CachingApiClient>();
		private static CachingApiClient _Last;
		private static string _Seed;
		
		private string _Dir;
		private HashSet<string> _Requesting = new HashSet<string>();
		private VLog _Log = VLog.Singleton();
		
		private CachingApiClient(string dir)
		{
			_Dir = dir;
		}
		
		/// <summary>
		/// One client per folder. Null gives the client made last.
		/// </summary>
		public static CachingApiClient Factory(string dir)
		{
			lock(_Clients) {
				if(dir == null) {
					return _Last;
				}
				CachingApiClient client;
				if(!_Clients.TryGetValue(dir, out client)) {
					client = new CachingApiClient(dir);
					_Clients[dir] = client;
				}
				_Last = client;
				return client;
			}
		}
		
		/// <summary>
		/// Records the server root the cache belongs to; only PrintStatus shows it.
		/// </summary>
		public static void SetSeed(string url)
		{
			_Seed = url;
		}
		
		/// <summary>
		/// Writes the file, creating the folder when needed. False when it could not be written,
		/// in which case no partial file is left.
		/// </summary>
		public bool Save(string name, byte[] data)
		{
			string path = PathOf(name);
			if(path == null || data == null) return false;
			try {
				Directory.CreateDirectory(_Dir);
				File.WriteAllBytes(path, data);
				return true;
			} catch(Exception e) {
				_Log.Info = "CachingApiClient.Save(): " + e.Message;
				Delete(name);
				return false;
			}
		}
		
		public void Delete(string name)
		{
			string path = PathOf(name);
			if(path == null) return;
			try {
				File.Delete(path);
			} catch(Exception) {
			}
		}
		
		/// <summary>
		/// Null when the file is absent or cannot be read.
		/// </summary>
		public byte[] LoadBytes(string name)
		{
			string path = PathOf(name);
			if(path == null) return null;
			try {
				return File.ReadAllBytes(path);
			} catch(Exception) {
				return null;
			}
		}
		
		/// <summary>
		/// Requesting while a download of that name runs, Ready when the file is in the folder,
		/// else None.
		/// </summary>
		public CacheStatus GetStatus(string name)
		{
			lock(_Requesting) {
				if(name != null && _Requesting.Contains(name)) {
					return CacheStatus.Requesting;
				}
			}
			string path = PathOf(name);
			return path != null && File.Exists(path) ? CacheStatus.Ready : CacheStatus.None;
		}
		
		/// <summary>
		/// Downloads the URL into the folder and returns the cache name, also when the download
		/// fails (the name is then not Ready). Null when the URL has no file name. A second call
		/// for a name that is being downloaded waits for the first one to end.
		/// </summary>
		public string RequestSync(string url)
		{
			string name = NameOf(url);
			if(name == null) return null;
			
			lock(_Requesting) {
				while(_Requesting.Contains(name)) {
					Monitor.Wait(_Requesting);
				}
				_Requesting.Add(name);
			}
			try {
				using(HttpResponseMessage response = _Http.Send(new HttpRequestMessage(HttpMethod.Get, url))) {
					if(response.IsSuccessStatusCode) {
						Save(name, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
					} else {
						_Log.Info = "CachingApiClient.RequestSync(): " + (int)response.StatusCode + " " + url;
					}
				}
			} catch(Exception e) {
				_Log.Info = "CachingApiClient.RequestSync(): " + e.Message + " " + url;
			} finally {
				lock(_Requesting) {
					_Requesting.Remove(name);
					Monitor.PulseAll(_Requesting);
				}
			}
			return name;
		}
		
		/// <summary>
		/// The seed, the folder, then one line per cached or requested name with its status.
		/// </summary>
		public string PrintStatus()
		{
			SortedSet<string> names = new SortedSet<string>();
			lock(_Requesting) {
				names.UnionWith(_Requesting);
			}
			try {
				if(Directory.Exists(_Dir)) {
					foreach(string path in Directory.GetFiles(_Dir)) {
						names.Add(Path.GetFileName(path));
					}
				}
			} catch(Exception) {
			}
			
			string str = "seed=" + _Seed + ", dir=" + _Dir;
			foreach(string name in names) {
				str += "\n\t" + name + ": " + GetStatus(name);
			}
			return str;
		}
		
		private string PathOf(string name)
		{
			if(string.IsNullOrEmpty(_Dir) || string.IsNullOrEmpty(name)) return null;
			return Path.Combine(_Dir, name);
		}
		
		private static string NameOf(string url)
		{
			if(url == null) return null;
			string name = url.Substring(url.LastIndexOf('/') + 1);
			return name.Length > 0 ? name : null;
		}
		
		public enum CacheStatus {None, Requesting, Ready}
	}
}
