// Stand-in for the Unity 4 engine: scene objects, components, messages and the frame loop,
// as far as the scripts in src/ call them. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool _Destroyed;
		public string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a._Destroyed;
			bool bNull = ReferenceEquals(b, null) || b._Destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineHost.Objects)
				foreach (Component c in go.Components)
					if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		/// <summary>
		/// Takes effect at once here, while Unity waits until after the current Update loop; the
		/// components and children of a destroyed GameObject are not marked destroyed, unlike in
		/// Unity.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (ReferenceEquals(o, null)) return;
			o._Destroyed = true;
			if (o is GameObject go) EngineHost.Objects.Remove(go);
			if (o is Component c && c.gameObject != null) c.gameObject.Components.Remove(c);
		}

		/// <summary>
		/// Copies only the name and local position: no components, and no "(Clone)" suffix as in
		/// Unity.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go == null) return null;
			GameObject copy = new GameObject(go.name);
			copy.transform.localPosition = go.transform.localPosition;
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		private bool _Active = true;
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			EngineHost.Objects.Add(this);
		}

		public bool activeSelf { get { return _Active; } }
		public bool activeInHierarchy
		{
			get { return _Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value) { _Active = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			Components.Add(c);
			if (c is Camera cam) Camera.current = cam;
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in Components)
				if (c is T t) return t;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.Objects)
				if (go.name == name) return go;
			return null;
		}

		/// <summary>Calls the named method on each MonoBehaviour of this object, as NGUI and the host do.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			// Inactive objects get the message and a missing method is silent, whereas Unity skips
			// inactive objects and by default logs an error.
			foreach (Component c in Components.ToArray())
				if (c is MonoBehaviour mb) EngineHost.Invoke(mb, methodName, value);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public GUITexture guiTexture { get { return gameObject.guiTexture; } }
		public AudioSource audio { get { return gameObject.audio; } }
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation;
		public Transform parent;

		public Vector3 position
		{
			// Adds the parents' positions only; their rotation and scale, which Unity applies, are
			// ignored.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour
	{
		internal bool _Started;

		public static void print(object message) { EngineHost.Print(message == null ? "Null" : message.ToString()); }

		/// <summary>Runs the routine up to its first yield now, then one step a frame.</summary>
		public void StartCoroutine(IEnumerator routine)
		{
			EngineHost.Step(this, routine);
		}

		public void StartCoroutine(string methodName)
		{
			StartCoroutine((IEnumerator)EngineHost.FindMethod(GetType(), methodName, 0).Invoke(this, null));
		}
	}

	/// <summary>
	/// The host's side of the engine stand-in: runs frames, empties the scene, takes clicks and typing,
	/// and keeps what was printed and drawn so that the host can show it.
	/// </summary>
	public static class EngineHost
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> _Coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
		public static readonly List<string> Output = new List<string>();
		public static string ResourcesFolder;
		public static bool IsQuit;
		public static int FrameCount;

		public static void Print(string line)
		{
			lock (Output) Output.Add(line);
			Console.WriteLine(line);
		}

		/// <summary>Destroys every object, so that the next scene starts with nothing.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray())
			{
				foreach (Component c in go.Components) c._Destroyed = true;
				go._Destroyed = true;
			}
			Objects.Clear();
			_Coroutines.Clear();
			lock (Output) Output.Clear();
			GUI.Reset();
			PlayerPrefs.Reset();
			IsQuit = false;
			FrameCount = 0;
		}

		/// <summary>One frame: Start where due, then FixedUpdate, Update, coroutines and OnGUI.</summary>
		public static void Frame()
		{
			List<MonoBehaviour> active = new List<MonoBehaviour>();
			foreach (GameObject go in Objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.Components.ToArray())
						if (c is MonoBehaviour mb) active.Add(mb);
			foreach (MonoBehaviour mb in active)
			{
				if (mb._Started || mb._Destroyed) continue;
				mb._Started = true;
				Invoke(mb, "Start", null);
			}
			active.RemoveAll(mb => !mb.gameObject.activeInHierarchy || mb._Destroyed);
			// FixedUpdate and Update run once each per frame here, whereas Unity may run
			// FixedUpdate zero or several times in a frame.
			foreach (MonoBehaviour mb in active) Invoke(mb, "FixedUpdate", null);
			foreach (MonoBehaviour mb in active) Invoke(mb, "Update", null);
			foreach (KeyValuePair<MonoBehaviour, IEnumerator> co in _Coroutines.ToArray())
			{
				_Coroutines.Remove(co);
				if (co.Key._Destroyed) continue;
				if (!co.Key.gameObject.activeInHierarchy) { _Coroutines.Add(co); continue; }
				Step(co.Key, co.Value);
			}
			GUI.BeginFrame();
			foreach (MonoBehaviour mb in active)
				if (mb.gameObject.activeInHierarchy && !mb._Destroyed) Invoke(mb, "OnGUI", null);
			GUI.EndFrame();
			FrameCount++;
		}

		public static void Click(float x, float y) { GUI.Click = new Vector2(x, y); }
		public static void Type(string text) { GUI.Typed = text; }
		public static IList<GUI.Drawing> Drawn { get { return GUI.LastFrame; } }

		internal static void Step(MonoBehaviour owner, IEnumerator routine)
		{
			try
			{
				// Whatever the routine yields is ignored, so a WaitForSeconds ends with the next
				// step rather than after its time as in Unity.
				if (routine.MoveNext()) _Coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
			}
			catch (Exception e)
			{
				Print("Exception: " + e);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, int arity)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == arity) return m;
			}
			return null;
		}

		internal static void Invoke(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, value == null ? 0 : 1) ?? FindMethod(mb.GetType(), name, value == null ? 1 : 0);
			if (m == null) return;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			try
			{
				m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Print("Exception in " + mb.GetType().Name + "." + name + ": " + e.InnerException);
			}
			catch (ArgumentException e)
			{
				Print("Exception in " + mb.GetType().Name + "." + name + ": " + e.Message);
			}
		}
	}
}
