using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;

/// <summary>
/// Builds the example's scene with its own folders, and the server stand-in on a free port with a
/// copy of the sample data, then drives them as the host and the user do.
/// </summary>
public sealed class Player : IDisposable
{
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
	public readonly Host Host;
	public GameServer Server;
	public string Url;

	public Player(bool server = true, string cache = null, string data = null)
	{
		Directory.CreateDirectory(Dir);
		Host = new Host(Path.Combine(AppContext.BaseDirectory, "Resources"), cache ?? Folder("cache"), data ?? Folder("data")) { FrameDelay = 0 };
		if (!server) return;
		CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), Folder("server"));
		Server = new GameServer(Folder("server"));
		Url = Server.Start(0);
	}

	public string Folder(string name)
	{
		return Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;
	}

	static void CopyFolder(string from, string to)
	{
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target, true);
		}
	}

	public string Config(string scenario, string domain = null)
	{
		return "{\"domain\": \"" + (domain ?? Url) + "\", \"dlap_uid\": \"u1\", \"gstory_type_id\": \"1\", \"scenario_id\": \"" + scenario
			+ "\", \"display_fit\": \"width_height\", \"first_name\": \"Ann\", \"last_name\": \"Lee\"}";
	}

	/// <summary>Builds the scene and hands StoryHandler the config, as the host app does.</summary>
	public Player Start(string scenario)
	{
		Host.Start(scenario == null ? null : Config(scenario));
		return this;
	}

	public void Do(string command) { Host.Command(command); }
	public void Tap() { Do("send NGameDialog OnPress true"); Frames(1); }
	public void Frames(int n) { Do("wait " + n); }

	/// <summary>The text once its line has streamed out in manual mode.</summary>
	public string Settled() { Frames(60); return Text; }

	/// <summary>Runs frames until the condition holds, failing after the time given.</summary>
	public void Until(Func<bool> condition, int seconds = 15)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met; screen:\n" + Host.PrintScreen() + (Server == null ? "" : string.Join("\n", Server.Requests)) + string.Join("\n", EngineHost.Output));
			EngineHost.Frame();
			Thread.Sleep(2);
		}
	}

	public IEnumerable<string> Drawn(string kind)
	{
		return EngineHost.Drawn.Where(d => d.Kind == kind).Select(d => d.Text);
	}

	/// <summary>The text the text box shows this frame, or null.</summary>
	public string Text { get { return Drawn("Label").LastOrDefault(); } }

	public bool Printed(string part) { lock (EngineHost.Output) return EngineHost.Output.Any(l => l.Contains(part)); }

	public bool Active(string name) { GameObject go = GameObject.Find(name); return go != null && go.activeInHierarchy; }

	public string Texture(string name)
	{
		Texture t = Host.ShownTexture(name);
		return t != null ? t.name : null;
	}

	public void ClickButton(string text)
	{
		GUI.Drawing b = EngineHost.Drawn.First(d => d.Kind == "Button" && d.Text == text);
		Do("click " + (b.Rect.x + b.Rect.width / 2) + " " + (b.Rect.y + b.Rect.height / 2));
	}

	/// <summary>Taps, a frame apart, until the condition holds.</summary>
	public void TapUntil(Func<bool> condition, int taps = 600)
	{
		for (int i = 0; i < taps && !condition(); i++) Tap();
		if (!condition()) throw new Exception("condition not met; screen:\n" + Host.PrintScreen());
	}

	/// <summary>Taps until the text box shows the whole of a line containing the part.</summary>
	public void ReadUntil(string part)
	{
		TapUntil(() => Text != null && Text.Contains(part));
	}

	/// <summary>Whether the server got a request containing the part, form bodies decoded.</summary>
	public bool Requested(string part) { lock (Server.Requests) return Server.Requests.Any(r => WebUtility.UrlDecode(r).Contains(part)); }
	public void Dispose()
	{
		if (Server != null) Server.Stop();
		EngineHost.Reset();
		try { Directory.Delete(Dir, true); } catch (IOException) {}
	}
}
