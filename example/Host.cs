using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the Android host app's part: names the folders, builds the scene, hands StoryHandler its
/// config and passes the user's commands on as NGUI presses, clicks and typing.
/// </summary>
public class Host
{
	/// <summary>Milliseconds a frame lasts; about 30 frames a second.</summary>
	public int FrameDelay = 33;

	public Host(string resourcesFolder, string cacheFolder, string dataFolder)
	{
		EngineHost.Reset();
		EngineHost.ResourcesFolder = resourcesFolder;
		Application.temporaryCachePath = cacheFolder;
		Application.persistentDataPath = dataFolder;
	}

	/// <summary>Builds the scene, runs the first frame and sends the config as Load, as the host app does.</summary>
	public void Start(string json)
	{
		Scene.Build();
		Frame();
		if (json != null) GameObject.Find("StoryHandler").SendMessage("Load", json);
	}

	public void Frame()
	{
		EngineHost.Frame();
		if (FrameDelay > 0) Thread.Sleep(FrameDelay);
	}

	/// <summary>Runs one command line; false once the program is to end.</summary>
	public bool Command(string line)
	{
		string[] w = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return true;
		switch (w[0])
		{
		case "send":
			GameObject target = GameObject.Find(w[1]);
			if (target == null) Console.WriteLine("no object " + w[1]);
			else target.SendMessage(w[2], w.Length > 3 ? Argument(w[3]) : null);
			break;
		case "slide":
			GameObject.Find("OptionSlider").GetComponent<UISlider>().value = Number(w[1]);
			GameObject.Find("NOptionDialog").SendMessage("OnSliderChange");
			break;
		case "click":
			EngineHost.Click(Number(w[1]), Number(w[2]));
			Frame();
			break;
		case "type":
			EngineHost.Type(line.Trim().Substring(5));
			Frame();
			break;
		case "wait":
			for (int i = int.Parse(w[1]); i > 0 && !EngineHost.IsQuit; i--) Frame();
			break;
		case "screen":
			Console.Write(PrintScreen());
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("commands: send OBJECT METHOD [ARG], slide VALUE, click X Y, type TEXT, wait N, screen, quit");
			break;
		}
		return !EngineHost.IsQuit;
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static object Argument(string s)
	{
		if (s == "true" || s == "false") return s == "true";
		string[] xy = s.Split(',');
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return new Vector2(x, y);
		return s;
	}

	/// <summary>What the last frame showed: GUI drawings, active NGUI objects and the textures on display.</summary>
	public string PrintScreen()
	{
		StringBuilder sb = new StringBuilder("--- frame " + EngineHost.FrameCount + "\n");
		string last = null;
		foreach (GUI.Drawing d in EngineHost.Drawn)
		{
			if (d.Kind == "Group" || (d.Kind == "Box" && string.IsNullOrEmpty(d.Text))) continue;
			string text = (d.Text ?? string.Empty).Replace("\n", " / ");
			if (d.Kind + text == last) continue;
			last = d.Kind + text;
			sb.Append("  ").Append(d.Kind).Append(' ').Append(d.Rect).Append(" \"").Append(text).Append("\"\n");
		}
		List<string> ngui = new List<string>();
		foreach (GameObject go in Scene.NguiObjects)
			if (go.activeInHierarchy) ngui.Add(go.name);
		sb.Append("  NGUI: ").Append(string.Join(", ", ngui)).Append('\n');
		List<string> shownTextures = new List<string>();
		foreach (string name in new[] { "Background", "CharacterLeft", "CharacterCenter", "CharacterRight", "AccessoryBack", "AccessoryFront", "ScrollEffect" })
		{
			Texture t = ShownTexture(name);
			if (t != null) shownTextures.Add(name + "=" + t.name + "(" + t.width + "x" + t.height + ")");
		}
		sb.Append("  textures: ").Append(string.Join(", ", shownTextures)).Append('\n');
		return sb.ToString();
	}

	/// <summary>The texture a display object shows: its material's or its GUITexture's; null while it is hidden.</summary>
	public static Texture ShownTexture(string name)
	{
		GameObject go = GameObject.Find(name);
		Texture t = go.renderer != null ? go.renderer.material.mainTexture : go.guiTexture.texture;
		return go.activeInHierarchy ? t : null;
	}
}
