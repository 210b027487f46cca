// Stand-in for the Unity 4 engine: screen, input, time, application, preferences, the device and
// the Android host app, as far as the scripts in src/ call them. The host sets what a device would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
	}

	public struct Touch
	{
		public TouchPhase phase { get; }
		public Vector2 position { get; }
	}

	/// <summary>No touch ever arrives and the mouse is never pressed.</summary>
	public static class Input
	{
		public static readonly Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Vector3 mousePosition { get { return new Vector3(0, 0); } }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Application
	{
		public static string temporaryCachePath;
		public static string persistentDataPath;

		/// <summary>Ends the host's frame loop.</summary>
		public static void Quit()
		{
			MonoBehaviour.print("Application.Quit");
			EngineHost.IsQuit = true;
		}
	}

	/// <summary>Values in memory; Save writes them to a file in persistentDataPath, read back at the next start.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> _Values;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath ?? ".", "PlayerPrefs.txt"); } }

		private static Dictionary<string, string> Values
		{
			get
			{
				if (_Values == null)
				{
					_Values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int eq = line.IndexOf('=');
							if (eq > 0) _Values[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
				}
				return _Values;
			}
		}

		internal static void Reset() { _Values = null; }

		public static float GetFloat(string key, float defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetFloat(string key, float value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }

		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
		}
	}

	public static class Handheld
	{
		public static void Vibrate() { MonoBehaviour.print("Handheld.Vibrate"); }
	}

	/// <summary>
	/// The Android host app: the current activity answers its package name, an Intent keeps its class
	/// name and extras, and startActivity prints them, which is how the config goes back to the host.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		public const string PackageName = "com.example.host";
		private string _Target;
		private readonly List<string> _Extras = new List<string>();

		public AndroidJavaObject(string className, params object[] args) {}

		public void Call(string methodName, params object[] args)
		{
			if (methodName == "startActivity")
			{
				AndroidJavaObject intent = (AndroidJavaObject)args[0];
				MonoBehaviour.print("startActivity: " + intent._Target);
				foreach (string extra in intent._Extras) MonoBehaviour.print("  extra " + extra);
			}
		}

		public T Call<T>(string methodName, params object[] args)
		{
			object result = null;
			if (methodName == "getPackageName") result = PackageName;
			if (methodName == "setClassName") { _Target = args[0] + "/" + args[1]; result = this; }
			if (methodName == "putExtra") { _Extras.Add(args[0] + "=" + args[1]); result = this; }
			return (T)result;
		}

		public void Dispose() {}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) {}

		public T GetStatic<T>(string fieldName)
		{
			return (T)(object)new AndroidJavaObject("android.app.Activity");
		}
	}
}
