// Stand-in for the Unity 4 engine: the immediate-mode GUI. Nothing is rendered; each call records
// what it would draw this frame, buttons answer the host's click and text fields the host's typing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public Font font;
		public int fontSize;
		public TextAnchor alignment;
		public RectOffset padding = new RectOffset();
		public float fixedWidth;
		public float fixedHeight;

		public GUIStyle() {}

		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
			active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
			font = other.font;
			fontSize = other.fontSize;
			alignment = other.alignment;
			padding = other.padding;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
		public GUIStyle window = new GUIStyle();
		public GUIStyle button = new GUIStyle();
		public GUIStyle box = new GUIStyle();
		public GUIStyle horizontalSlider = new GUIStyle();
		public GUIStyle horizontalSliderThumb = new GUIStyle();
	}

	public static class GUIUtility
	{
		/// <summary>Nothing is rendered, so the rotation is not kept.</summary>
		public static void RotateAroundPivot(float angle, Vector2 pivot) {}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		/// <summary>One thing drawn: its kind, its rectangle on the screen and its text.</summary>
		public class Drawing
		{
			public string Kind;
			public Rect Rect;
			public string Text;
		}

		public static Color color = new Color(1, 1, 1);
		public static Color backgroundColor = new Color(1, 1, 1);
		public static Matrix4x4 matrix;

		internal static Vector2? Click;
		internal static string Typed;
		internal static IList<Drawing> LastFrame = new List<Drawing>();
		private static List<Drawing> _Drawn = new List<Drawing>();
		private static Vector2 _Offset;
		private static readonly Stack<Vector2> _Offsets = new Stack<Vector2>();
		private static Rect? _Focus;

		internal static void Reset()
		{
			Click = null;
			Typed = null;
			_Focus = null;
			LastFrame = new List<Drawing>();
		}

		internal static void BeginFrame()
		{
			_Drawn = new List<Drawing>();
			_Offset = new Vector2(0, 0);
			_Offsets.Clear();
		}

		internal static void EndFrame()
		{
			LastFrame = _Drawn;
			Click = null;
		}

		private static Rect Record(string kind, Rect r, string text)
		{
			Rect screen = new Rect(r.x + _Offset.x, r.y + _Offset.y, r.width, r.height);
			_Drawn.Add(new Drawing { Kind = kind, Rect = screen, Text = text });
			return screen;
		}

		private static bool TakeClick(Rect screen)
		{
			if (Click == null || !screen.Contains(Click.Value)) return false;
			Click = null;
			return true;
		}

		/// <summary>
		/// Both ignore the style here, so nothing it sets reaches the recorded drawing.
		/// </summary>
		public static void Label(Rect r, string text, GUIStyle style) { Record("Label", r, text); }
		public static void Box(Rect r, string text, GUIStyle style) { Record("Box", r, text); }

		public static bool Button(Rect r, string text, GUIStyle style = null) { return TakeClick(Record("Button", r, text)); }

		public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend)
		{
			Record("Texture", r, image == null ? null : image.name);
		}

		/// <summary>
		/// Returns the value it was given, so the user can never move the slider here, unlike
		/// Unity, where dragging the thumb changes the result.
		/// </summary>
		public static float HorizontalSlider(Rect r, float value, float min, float max, GUIStyle slider, GUIStyle thumb)
		{
			Record("Slider", r, value.ToString());
			return value;
		}

		/// <summary>A click on the field focuses it; the host's typing then replaces its text.</summary>
		public static string TextField(Rect r, string text)
		{
			Rect screen = Record("TextField", r, text);
			if (TakeClick(screen)) _Focus = screen;
			if (Typed != null && _Focus.Equals(screen))
			{
				text = Typed;
				Typed = null;
			}
			return text;
		}

		/// <summary>
		/// Runs the window function at once as a group offset by the window's position and records
		/// no title, whereas Unity shows the title and lets nothing outside the window take input.
		/// </summary>
		public static Rect ModalWindow(int id, Rect r, WindowFunction func, string text, GUIStyle style)
		{
			BeginGroup(r, style);
			func(id);
			EndGroup();
			return r;
		}

		public static void BeginGroup(Rect r, GUIStyle style)
		{
			Record("Group", r, null);
			_Offsets.Push(_Offset);
			_Offset = new Vector2(_Offset.x + r.x, _Offset.y + r.y);
		}

		public static void EndGroup() { _Offset = _Offsets.Pop(); }
	}
}
