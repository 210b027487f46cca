/*
 * Starts the host with the optional config argument and folders under the temp path, then runs
 * commands that a background thread reads from standard input, keeping frames going between them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The example host: `dotnet run --project example -- CONFIG_JSON`, then commands on standard input,
/// one a line (see README).
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string temp = Path.Combine(Path.GetTempPath(), "storyplayer");
		Host host = new Host(Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(temp, "cache"), Path.Combine(temp, "data"));
		// Reads back the paths the Host constructor set.
		Directory.CreateDirectory(Application.temporaryCachePath);
		Directory.CreateDirectory(Application.persistentDataPath);
		host.Start(args.Length > 0 ? args[0] : null);

		BlockingCollection<string> lines = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (!EngineHost.IsQuit)
		{
			string line;
			// Waits at most one frame delay for a line, so idle frames keep their pace; once input
			// has closed and drained, the loop ends.
			if (lines.TryTake(out line, host.FrameDelay))
			{
				if (!host.Command(line)) break;
			}
			else if (lines.IsCompleted)
			{
				break;
			}
			else
			{
				EngineHost.Frame();
			}
		}
		return 0;
	}
}
