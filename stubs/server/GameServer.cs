// A stand-in for the game's server, not the server itself: it serves the story files and answers the
// few CGI calls the player makes from a data folder (script/{type}/{id}.dat and scenarios.json).
// Routes are matched by the end of the request path, so any prefix (a debug domain) works.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public class GameServer
{
	private static readonly Regex SCRIPT_PATH = new Regex(@"/script/([A-Za-z0-9_-]+)/([A-Za-z0-9_-]+)\.dat$");
	private const string PLAY_CHECK_CGI = "/cgi-bin/appli/appli_user_play_check.cgi";
	private const string FOLLOW_SCENARIO_CGI = "/cgi-bin/appli/appli_get_follow_scenario.cgi";
	private const string SEND_ERROR_CGI = "/cgi-bin/appli/appli_send_error.cgi";
	
	private string _DataDir;
	private HttpListener _Listener;
	
	/// <summary>
	/// Each served request as "METHOD path?query", plus " body" for a POST. Lock it to read it
	/// while the server runs.
	/// </summary>
	public List<string> Requests = new List<string>();
	
	public GameServer(string dataDir)
	{
		_DataDir = dataDir;
	}
	
	/// <summary>
	/// Listens on 127.0.0.1 at the port, or at a free one for 0, and returns the base URL,
	/// "http://127.0.0.1:PORT/".
	/// </summary>
	public string Start(int port)
	{
		for(int attempt = 0; ; attempt++) {
			int p = port != 0 ? port : FreePort();
			string url = "http://127.0.0.1:" + p + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			try {
				listener.Start();
			} catch(HttpListenerException) {
				// A free port can be taken between finding it and binding it.
				if(port != 0 || attempt >= 5) throw;
				continue;
			}
			_Listener = listener;
			new Thread(() => Serve(listener)) { IsBackground = true }.Start();
			return url;
		}
	}
	
	public void Stop()
	{
		if(_Listener == null) return;
		_Listener.Close();
		_Listener = null;
	}
	
	/// <summary>
	/// A port nothing listens on now.
	/// </summary>
	public static int FreePort()
	{
		TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
		tcp.Start();
		int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
		tcp.Stop();
		return port;
	}
	
	private void Serve(HttpListener listener)
	{
		while(true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch(Exception) {
				return; // stopped
			}
			try {
				Handle(context);
			} catch(Exception e) {
				Console.WriteLine("error: " + e.Message);
				try { context.Response.Abort(); } catch(Exception) {}
			}
		}
	}
	
	private void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string body = null;
		if(request.HttpMethod == "POST") {
			using(StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
				body = reader.ReadToEnd();
			}
		}
		string line = request.HttpMethod + " " + request.RawUrl + (body != null ? " " + body : "");
		lock(Requests) {
			Requests.Add(line);
		}
		Console.WriteLine(line);
		
		// POST calls read their form body, GET calls their query string.
		NameValueCollection form = HttpUtility.ParseQueryString(body ?? request.Url.Query);
		string path = request.Url.AbsolutePath;
		Match script = SCRIPT_PATH.Match(path);
		
		if(script.Success) {
			string file = Path.Combine(_DataDir, "script", script.Groups[1].Value, script.Groups[2].Value + ".dat");
			if(File.Exists(file)) {
				Answer(context, 200, "application/octet-stream", File.ReadAllBytes(file));
			} else {
				Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			}
		} else if(path.EndsWith(PLAY_CHECK_CGI)) {
			JsonNode entry = Entry(form["gstory_type_id"], form["scenario_id"]);
			AnswerJson(context, entry != null ? entry.ToJsonString() : "{}");
		} else if(path.EndsWith(FOLLOW_SCENARIO_CGI)) {
			AnswerJson(context, FollowScenario(form["gstory_type_id"], form["scenario_id"]));
		} else if(path.EndsWith(SEND_ERROR_CGI)) {
			Console.WriteLine("error report from " + form["dlap_uid"] + ": " + form["error_report"]);
			AnswerJson(context, "{}");
		} else {
			Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}
	}
	
	/// <summary>
	/// The entry "{type}/{id}" of data/scenarios.json, null when absent.
	/// </summary>
	private JsonNode Entry(string type, string id)
	{
		string file = Path.Combine(_DataDir, "scenarios.json");
		if(type == null || id == null || !File.Exists(file)) return null;
		JsonObject table = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
		JsonNode entry;
		if(table == null || !table.TryGetPropertyValue(type + "/" + id, out entry)) return null;
		return entry;
	}
	
	/// <summary>
	/// Follows the table's next_scenario_id chain from the id, numbering the ids from "1".
	/// </summary>
	private string FollowScenario(string type, string id)
	{
		JsonObject following = new JsonObject();
		HashSet<string> seen = new HashSet<string>();
		string next = id;
		while(next != null && seen.Add(next)) {
			JsonNode entry = Entry(type, next);
			JsonNode value = entry is JsonObject ? entry["next_scenario_id"] : null;
			next = value != null ? value.ToString() : null;
			if(!string.IsNullOrEmpty(next)) {
				following[(following.Count + 1).ToString()] = next;
			}
		}
		JsonObject answer = new JsonObject();
		answer["following_next_scenario_id"] = following;
		answer["gstory_type_id"] = type;
		return answer.ToJsonString();
	}
	
	private static void AnswerJson(HttpListenerContext context, string json)
	{
		Answer(context, 200, "application/json", Encoding.UTF8.GetBytes(json));
	}
	
	private static void Answer(HttpListenerContext context, int status, string contentType, byte[] data)
	{
		HttpListenerResponse response = context.Response;
		response.StatusCode = status;
		response.ContentType = contentType;
		response.ContentLength64 = data.Length;
		response.OutputStream.Write(data, 0, data.Length);
		response.Close();
	}
	
	/// <summary>
	/// server [port [data folder]]: port 18080 and the data folder beside the program by default.
	/// Runs until Ctrl+C or until it is killed; a closed standard input does not stop it.
	/// </summary>
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
		string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
		
		GameServer server = new GameServer(dataDir);
		string url = server.Start(port);
		Console.WriteLine("Stand-in game server at " + url + " serving " + dataDir + " (Ctrl+C stops it)");
		
		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (sender, e) => {
			e.Cancel = true;
			stop.Set();
		};
		stop.WaitOne();
		server.Stop();
	}
}
