/*
 * Sends real HTTP requests from the caching client, the story downloader and the API client to a
 * GameServer started on a free port. ServerTest gives each test instance its own temp root with
 * data and cache folders. It writes stories and the scenario table into the data folder, and on
 * Dispose it stops the server and deletes the root. xUnit builds a new instance per test, so no
 * files or server are shared between tests. LastRequest reads the server's request log under its
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;

using Calbezo;
using Xunit;

namespace NetworkTests
{
	/// <summary>
	/// Runs the server stand-in on a free port over a temp data folder of its own. The base URL has
	/// a debug-domain prefix, which the stand-in must ignore.
	/// </summary>
	public abstract class ServerTest : IDisposable
	{
		protected static readonly byte[] Story = {1, 2, 3, 4};
		
		protected readonly string Root;
		protected readonly string DataDir;
		protected readonly string CacheDir;
		protected readonly GameServer Server;
		protected readonly string BaseUrl;
		
		protected ServerTest()
		{
			Root = Directory.CreateTempSubdirectory("network-tests").FullName;
			DataDir = Path.Combine(Root, "data");
			CacheDir = Path.Combine(Root, "cache");
			Directory.CreateDirectory(DataDir);
			Directory.CreateDirectory(CacheDir);
			Server = new GameServer(DataDir);
			// Port 0 lets the server pick a free port. Start returns the base URL, and a host-name
			// segment is added to it as a path.
			BaseUrl = Server.Start(0) + "testserver.example/";
		}
		
		public void Dispose()
		{
			Server.Stop();
			Directory.Delete(Root, true);
		}
		
		/// <summary>
		/// Stories are stored as script/{type}/{id}.dat under the data folder.
		/// </summary>
		protected void WriteStory(string type, string id, byte[] data)
		{
			Directory.CreateDirectory(Path.Combine(DataDir, "script", type));
			File.WriteAllBytes(Path.Combine(DataDir, "script", type, id + ".dat"), data);
		}
		
		/// <summary>
		/// The table maps "type/id" keys to the next story; the play check and the preload read it.
		/// </summary>
		protected void WriteTable(string json)
		{
			File.WriteAllText(Path.Combine(DataDir, "scenarios.json"), json);
		}
		
		protected string LastRequest()
		{
			lock(Server.Requests) {
				// Throws if no request has been logged yet.
				return Server.Requests[Server.Requests.Count - 1];
			}
		}
	}
	
	public class CacheTests : ServerTest
	{
		[Fact]
		public void AMissingFileLeavesNothingCached()
		{
			CachingApiClient cache = CachingApiClient.Factory(CacheDir);
			
			// Story 999 is never written, so the request fails and leaves neither a status nor
			// bytes in the cache.
			string name = cache.RequestSync(BaseUrl + "script/2/999.dat");
			
			Assert.Equal(CachingApiClient.CacheStatus.None, cache.GetStatus(name));
			Assert.Null(cache.LoadBytes(name));
		}
		
		[Fact]
		public void ANameIsRequestingWhileItsDownloadRuns()
		{
			CachingApiClient cache = CachingApiClient.Factory(CacheDir);
			// A listener that accepts the connection but never answers keeps the download in
			// flight, so the status can be read mid-request.
			TcpListener hold = new TcpListener(IPAddress.Loopback, 0);
			hold.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)hold.LocalEndpoint).Port + "/script/2/105.dat";
			Thread request = new Thread(() => cache.RequestSync(url));
			request.Start();
			
			using(TcpClient connection = hold.AcceptTcpClient()) {
				Assert.Equal(CachingApiClient.CacheStatus.Requesting, cache.GetStatus("105.dat"));
				// The connection is closed and the listener stopped, so the request ends in
				// failure and the name goes back to None.
				hold.Stop();
			}
			
			Assert.True(request.Join(TimeSpan.FromSeconds(10)));
			Assert.Equal(CachingApiClient.CacheStatus.None, cache.GetStatus("105.dat"));
		}
		
		[Fact]
		public void SaveToAFolderThatCannotBeWrittenSaysSo()
		{
			// Root runs ignore permissions, so the folder is made impossible by a file in its path.
			string file = Path.Combine(Root, "plain-file");
			// A plain file where a folder is needed makes the cache path impossible to create.
			File.WriteAllText(file, "x");
			CachingApiClient cache = CachingApiClient.Factory(Path.Combine(file, "cache"));
			
			Assert.False(cache.Save("tmp.dat", Story));
			Assert.Equal(CachingApiClient.CacheStatus.None, cache.GetStatus("tmp.dat"));
		}
	}
	
	public class DownloadTests : ServerTest
	{
		[Fact]
		public void APreloadThatStopsForANextCheckLeavesTheChecksStatus()
		{
			// The table says 105 is followed by 106, which the server does not have.
			WriteTable("{\"2/105\": {\"next_gstory_type_id\": \"2\", \"next_scenario_id\": \"106\"}}");
			VStoryDownload download = new VStoryDownload();
			download.CheckWritableStorage(new[] { CacheDir });
			download.SetConfig(VConfig.Factory("{\"domain\": \"" + BaseUrl + "\", \"dlap_uid\": \"u1\"}"));
			ManualResetEventSlim checkedNext = new ManualResetEventSlim();
			download.OnCheckedNextStory += c => checkedNext.Set();
			
			// 106 is not on the server, so the preload waits a second before it tries again
			download.PreDownloadStories("2", "105");
			// Waits up to five seconds until the preload has asked for 106, so the check below
			// runs while the preload is retrying.
			SpinWait.SpinUntil(() => { lock(Server.Requests) return Server.Requests.Exists(r => r.Contains("script/2/106.dat")); }, 5000);
			download.CheckNextStory("2", "105", null);
			Assert.True(checkedNext.Wait(5000));
			// Gives the preload's retry time to fail again after the check has finished; the error
			// flag must still be clear.
			Thread.Sleep(1500);
			
			Assert.False(download.IsError());
		}
	}
	
	public class ApiClientTests : ServerTest
	{
		[Fact]
		public void PostSendsAFormWithADictionaryAsJsonAndParsesTheAnswer()
		{
			WriteTable("{\"2/105\": {\"next_gstory_type_id\": \"2\", \"next_scenario_id\": \"106\"}}");
			ApiClient api = ApiClient.Factory();
			api.Set(VConfig.GSTORY_TYPE_PARAM, "2");
			api.Set(VConfig.SCENARIO_PARAM, "105");
			// A dictionary value goes into the form as a JSON string.
			api.Set(VConfig.CHOICE_PARAM, new Dictionary<string, object> { {"q1", "2"} });
			
			Dictionary<string, object> answer = api.RequestByPost(BaseUrl + VConfig.PLAY_CHECK_CGI);
			
			Assert.Equal("106", answer[VConfig.NEXT_SCENARIO_PARAM]);
			string request = LastRequest();
			Assert.StartsWith("POST ", request);
			// The logged request reads "POST <path> <body>", so the body starts after the second
			// space.
			string body = request.Substring(request.IndexOf(' ', 5) + 1);
			Dictionary<string, object> choices = MiniJson.Deserialize(HttpUtility.ParseQueryString(body)[VConfig.CHOICE_PARAM]) as Dictionary<string, object>;
			Assert.Equal("2", choices["q1"]);
		}
		
		[Fact]
		public void GetSendsTheParametersEscapedInTheQuery()
		{
			ApiClient api = ApiClient.Factory();
			api.Set(VConfig.ERROR_REPORT_PARAM, "UNITY/a:1&b:2");
			
			Dictionary<string, object> answer = api.RequestByGet(BaseUrl + VConfig.REPORT_ERROR_CGI);
			
			Assert.NotNull(answer);
			string request = LastRequest();
			Assert.StartsWith("GET ", request);
			// After "GET " the logged request is a path and query; a dummy host turns it into a
			// Uri so the query can be parsed.
			Assert.Equal("UNITY/a:1&b:2", HttpUtility.ParseQueryString(new Uri("http://h" + request.Substring(4)).Query)[VConfig.ERROR_REPORT_PARAM]);
		}
		
		[Fact]
		public void AnAnswerThatIsNotAJsonObjectGivesNull()
		{
			// Valid JSON, but an array and not an object.
			WriteStory("2", "105", System.Text.Encoding.UTF8.GetBytes("[1, 2]"));
			
			Assert.Null(ApiClient.Factory().RequestByGet(BaseUrl + "script/2/105.dat"));
		}
		
		[Fact]
		public void ARefusedConnectionGivesNull()
		{
			ApiClient api = ApiClient.Factory();
			api.Set(VConfig.SCENARIO_PARAM, "105");
			
			// Nothing listens on this port, so the connection is refused.
			Assert.Null(api.RequestByPost("http://127.0.0.1:" + GameServer.FreePort() + "/" + VConfig.PLAY_CHECK_CGI));
		}
	}
}
