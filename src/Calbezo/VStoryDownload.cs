/*
 * Downloads, caches and loads story scripts, and asks the server which scenario comes next.
 * CheckWritableStorage is the only place the cache client is created, so it must return a config
 * before any method that touches the cache. DownloadCurrentStory, PreDownloadStories and
 * CheckNextStory each start a background thread and share the single Status field, and their
 * events are raised from those threads. On failure, the error item carries the request arguments
 * and a retry handler that restarts the same job.
 */
using UnityEngine;
using System.Collections.Generic;

using Calbezo;
using System.IO;
using System.Threading;

namespace Calbezo
{
	public class VStoryDownload
	{
		private const int RETRY_LIMIT = 3;
		private const int SLEEP_MSEC = 1000;

		private CachingApiClient _CachingApi;
		public DownloadStatus Status;
		
		private VConfig _Config  = new VConfig();
		private VLog _Log = VLog.Singleton();
		
		public VStoryDownload()
		{}
		
		public event DownloadedHandler OnDownloadedCurrentStory;
		public event DownloadedHandler OnCheckedNextStory;
		public event VError.ReceiveErrorHandler OnError;
		
		public VConfig CheckWritableStorage(string[] dirs)
		{
			// Writes a 512 KiB test file to each directory in order and returns a config for the
			// first one that accepts it. The cache client is left pointing at the last directory
			// tried, even when null is returned.
			if(dirs == null || dirs.Length == 0) return null;
			
			byte[] data = new byte[1024 * 512];
			for(int i = 0; i < dirs.Length; i++)
			{
				VConfig c = new VConfig();
				c.TempDir = dirs[i];
				_CachingApi = CachingApiClient.Factory(c.TempDir);
				_Log.Info = c.TempDir;
				if(_CachingApi.Save("tmp.dat", data)) {
					_CachingApi.Delete("tmp.dat");
					return c;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Merges rather than replaces, so only non-empty values in config overwrite the stored
		/// base URL, user id and other settings.
		/// </summary>
		public void SetConfig(VConfig config)
		{
			_Config.Merge(config);
		}
		
		public void ClearWork()
		{
			Status = DownloadStatus.None;
		}
		
		/// <summary>
		/// Preloading is not counted as working.
		/// </summary>
		public bool IsWorking()
		{
			return Status == DownloadStatus.DoingCurrent || Status == DownloadStatus.DoingNext;
		}
		
		public bool IsError()
		{
			return Status == DownloadStatus.Error;
		}
		
		/// <summary>
		/// Stores the file in the cache as its name without extension plus ".dat" and returns that
		/// name. For example, a path ending in "105.dat" is cached as "105.dat" and returns "105".
		/// Any exception is logged and gives null.
		/// </summary>
		public string CopyStory(string path)
		{
			try {
				FileInfo file = new FileInfo(path);
				string id = Path.GetFileNameWithoutExtension(path);
				using(BinaryReader binaryReader = new BinaryReader(File.Open(path, FileMode.Open))) {
					byte[] b = binaryReader.ReadBytes((int)file.Length);
					if(_CachingApi.Save(GetCurrentCacheName(id), b)) {
						return id;
					}
				}
			} catch(System.Exception e) {
				_Log.Error = e.Message;
			}
			return null;
		}
		
		public VStory LoadCurrentStory(byte[] bytes)
		{
			VStoryLoader loader = new VStoryLoader();
			loader.SetVersion30();
			VStory story = loader.Load(bytes);
			loader.Clear();
			return story;
		}
		
		public VStory LoadCurrentStory(string type, string id)
		{
			// Only a cache entry that is Ready and holds at least one byte is parsed; otherwise
			// the result is null.
			string cacheName = GetCurrentCacheName(id);
			if(_CachingApi.GetStatus(cacheName) != CachingApiClient.CacheStatus.Ready) {
				return null;
			}
			
			byte[] bytes = _CachingApi.LoadBytes(cacheName);
			if(bytes == null || bytes.Length == 0) {
				return null;
			}
			
			VStory story = LoadCurrentStory(bytes);
			return story;
		}
		
		public void DownloadCurrentStory(string type, string id)
		{
			if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			
			// Skips work that is already done or in flight, so repeated calls do not start
			// duplicate downloads.
			if(IsCurrentReady(id) || IsCurrentRequesting(id)) {
				return;
			}
			
			Status = DownloadStatus.DoingCurrent;
			
			new Thread(() => {
				_Log.Info = "DownloadCurrentStory()[start]: " + GetStoryUrl(type, id);
				// The counter drops before each request, so values 3, 2, 1 and 0 allow four
				// requests, with a one-second pause after each failure.
				int retry = RETRY_LIMIT;
				while(retry >= 0) {
					retry--;
					_CachingApi.RequestSync(GetStoryUrl(type, id));
					if(IsCurrentReady(id)) break;
					Thread.Sleep(SLEEP_MSEC);
				}
				
				// The result config carries only the type and id, for the downloaded event or for
				// the retry handler.
				VConfig c = new VConfig();
				c.GstoryTypeId = type;
				c.ScenarioId = id;
				
				if(IsCurrentReady(id)) {
					Status = DownloadStatus.None;
					
					_Log.Info = "DownloadCurrentStory()[ready]: " + GetStoryUrl(type, id);
					
					if(OnDownloadedCurrentStory != null) {
						OnDownloadedCurrentStory.Invoke(c);
					}
				} else {
					Status = DownloadStatus.Error;
					if(OnError != null) {
						VError.Item e = VError.Get(VError.DOWNLOAD_STORY);
						e.Argument1 = c;
						e.OnRetry += RetryDownloadCurrentStory;
						OnError.Invoke(this, e);
					}
				}
			}).Start();
		}
		
		private void RetryDownloadCurrentStory(VError.Item e)
		{
			VConfig c = e.Argument1 as VConfig;
			if(c == null) return;
			DownloadCurrentStory(c.GstoryTypeId, c.ScenarioId);
		}
		
		/// <summary>
		/// Asks the server for follow-on scenarios and caches them in the background. It raises no
		/// events; the outcome shows only in Status. Starting another download, a next check or
		/// ClearWork changes Status and stops the loop, and the preload then leaves Status to them.
		/// </summary>
		public void PreDownloadStories(string type, string id)
		{
			if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			
			Status = DownloadStatus.DoingPreload;
			
			new Thread(() => {
				// Works on a copy, so parsing the follow-scenario reply does not change the shared
				// settings.
				VConfig c = _Config.Clone();
				int retry = RETRY_LIMIT;
				
				Dictionary<string, object> dic = null;
				// Here retry drops only on failure, and whatever is left carries into the download
				// loop below as its remaining failure allowance.
				while(retry >= 0) {
					dic = GetFollowScenario(type, id);
					if(dic != null) {
						c.Parse(dic);
						break;
					}
					Thread.Sleep(SLEEP_MSEC);
					retry--;
				}
				
				if(dic == null) {
					if(Status == DownloadStatus.DoingPreload) Status = DownloadStatus.Error;
					return;
				}
				
				Queue<string> queue = new Queue<string>();
				if(dic.ContainsKey(VConfig.FOLLOWING_NEXT_SCENARIO_PARAM)) {
					Dictionary<string, object> ids = dic[VConfig.FOLLOWING_NEXT_SCENARIO_PARAM] as Dictionary<string, object>;
					foreach(object o in ids.Values) {
						string  id2 = o as string;
						if(string.IsNullOrEmpty(id2)) continue;
						// Uses the base URL and type id from the server reply when it supplied
						// them; otherwise it uses the configured ones.
						string url = c.BaseUrl + string.Format(VConfig.STORY_CGI, c.GstoryTypeId, id2);
						queue.Enqueue(url);
					}
				}
				
				while(retry >= 0) {
					// Stops as soon as another job has taken over Status.
					if(Status != DownloadStatus.DoingPreload) {
						break;
					}
					
					if(queue.Count == 0) {
						break;
					}
					
					string url = queue.Dequeue();
					_Log.Info = "PreDownloadStories(): " + url;
					
					string id3 = _CachingApi.RequestSync(url);
					if(_CachingApi.GetStatus(id3) != CachingApiClient.CacheStatus.Ready) {
						// A failed URL goes to the back of the queue, so the other URLs are tried
						// before it again.
						queue.Enqueue(url);
						Thread.Sleep(SLEEP_MSEC); // 繰り返すことで遅いファイルによって遅くなってしまうので
						retry--;
					}
				}
				
				// Status is set only while the preload still owns it. An empty queue means
				// success; any URL left means the failure allowance ran out.
				if(Status != DownloadStatus.DoingPreload) return;
				if(queue.Count == 0) {
					Status = DownloadStatus.None;
				} else {
					Status = DownloadStatus.Error;
				}
			}).Start();
		}

		public void CheckNextStory(string type, string id, Dictionary<string, object> choices)
		{
			if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return;
			}
			
			Status = DownloadStatus.DoingNext;
			
			new Thread(() => {
				_Log.Info = "CheckNextStory(): " + type + "/" + id;
				int retry = RETRY_LIMIT;
				while(retry >= 0) {
					retry--;
					Dictionary<string, object> dic = RequestPlayCheck(type, id, choices);
					if(dic == null) {
						Thread.Sleep(SLEEP_MSEC);
						continue;
					}
					
					VConfig c = VConfig.Factory(dic);
					// A reply without usable next ids counts as a failed attempt but is retried
					// without the pause.
					if(!c.IsNextParametersValid()) continue;
					
					Status = DownloadStatus.None;
					OnCheckedNextStory.Invoke(c);

					return;
				}
				Status = DownloadStatus.Error;
				if(OnError != null) {
					VError.Item e = VError.Get(VError.USER_PLAY_CHECK);

					e.OnRetry += RetryCheckNextStory;
					
					VConfig c = new VConfig();
					c.GstoryTypeId = type;
					c.ScenarioId = id;
					e.Argument1 = c;
					e.Argument2 = choices;
					
					OnError.Invoke(this, e);
				}
			}).Start();
		}
		
		private void RetryCheckNextStory(VError.Item error)
		{
			VConfig c = error.Argument1 as VConfig;
			if(c == null) return;
			CheckNextStory(c.GstoryTypeId, c.ScenarioId, error.Argument2 as Dictionary<string, object>);
		}
		
		/// <summary>
		/// Both checks look up the cache entry named id plus ".dat".
		/// </summary>
		public bool IsCurrentRequesting(string id)
		{
			return _CachingApi.GetStatus(GetCurrentCacheName(id)) == CachingApiClient.CacheStatus.Requesting;
		}
		
		public bool IsCurrentReady(string id)
		{
			return _CachingApi.GetStatus(GetCurrentCacheName(id)) == CachingApiClient.CacheStatus.Ready;
		}
		
		public void Delete(string id)
		{
			_CachingApi.Delete(GetCurrentCacheName(id));
		}
		
		private string GetCurrentCacheName(string id)
		{
			return id + ".dat";
		}
		
		/// <summary>
		/// Plain concatenation, so BaseUrl must end with its separator; type "2" and id "105"
		/// append "script/2/105.dat".
		/// </summary>
		private string GetStoryUrl(string type, string id)
		{
			return _Config.BaseUrl + string.Format(VConfig.STORY_CGI, type, id);
		}
		
		public Dictionary<string, object> RequestPlayCheck(string type, string id, Dictionary<string, object> choices)
		{
			if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return null;
			}
			
			ApiClient api = ApiClient.Factory();
			api.Set(VConfig.DLAP_UID_PARAM, _Config.DlapUid);
			api.Set(VConfig.GSTORY_TYPE_PARAM, type);
			api.Set(VConfig.SCENARIO_PARAM, id);
			// choice_answer is sent only when there is at least one choice.
			if(choices != null && choices.Count > 0) {
				api.Set(VConfig.CHOICE_PARAM, choices);
			}
			
			return api.RequestByPost(_Config.BaseUrl + VConfig.PLAY_CHECK_CGI);
		}
		
		public Dictionary<string, object> GetFollowScenario(string type, string id)
		{
			if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id)) {
				return null;
			}
			
			ApiClient api = ApiClient.Factory();
			api.Set(VConfig.DLAP_UID_PARAM, _Config.DlapUid);
			api.Set(VConfig.GSTORY_TYPE_PARAM, type);
			api.Set(VConfig.SCENARIO_PARAM, id);
			
			return api.RequestByPost(_Config.BaseUrl + VConfig.FOLLOW_SCENARIO_CGI);
		}
		
		public enum DownloadStatus {None, DoingCurrent, DoingPreload, DoingNext, Error}
		
		public delegate void DownloadedHandler(VConfig config);
	}
}
