/*
 * Yes/no confirmation dialog for finishing. Show pushes a "finish" gesture context once, rebuilds
 * the styles from GuiConfig and centres the window. OnGUI draws the window modally on every pass
 * while it is shown. Yes raises OnReceiveMessage with a FinishMessage and then hides; No only
 * hides.
 */
using UnityEngine;

public class FinishDialog : MonoBehaviour
{
	public static FinishDialog Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(FinishDialog)) as FinishDialog; }
		return _Instance;
	}

	private static FinishDialog _Instance;

	private VGesture _Gesture;
	private bool _IsShown = false;
	private Rect _WindowRect;
	
	public Texture2D DialogImage;
	private GUIStyle _DialogStyle;
	
	public Texture2D YesImage;
	private GUIStyle _YesStyle;
	
	public Texture2D NoImage;
	private GUIStyle _NoStyle;
	
	public event GuiCommunicator.ReceiveMessageHandler OnReceiveMessage;

	void Start()
	{
		_Gesture = VGesture.Singleton();
	}
	
	public void Show()
	{
		if (!_IsShown) { _IsShown = true; _Gesture.Push("finish"); }

		GuiConfig config = GuiConfig.Singleton();
		_DialogStyle = config.MakeWindowStyle(DialogImage);
		_YesStyle = config.MakeButtonStyle(YesImage);
		_NoStyle = config.MakeButtonStyle(NoImage);

		//	DialogImageの仕様は2（yes or no）ボタン
		int w = config.ButtonWidth * 4 + config.Padding * 2 + config.Space;
		int h = config.ButtonHeight * 4 + config.Padding * 2 + config.Space;
		_WindowRect = new Rect((Screen.width - w) / 2, (Screen.height - h) / 2, w, h);
	}
	
	public void Hide()
	{
		if (_IsShown)
		{
			_IsShown = false;
			_Gesture.Pop();
		}
	}

	void OnGUI()
	{
		if (_IsShown)
		{
			GuiConfig config = GuiConfig.Singleton();
			config.GuiDrawBackMask();
			_WindowRect = GUI.ModalWindow(0, _WindowRect, DrawComponents, string.Empty, _DialogStyle);
		}
	}

	void DrawComponents(int wid)
	{
		GuiConfig config =GuiConfig.Singleton();
		int w = config.ButtonWidth * 2;
		int h = config.ButtonHeight * 3 / 2;
		int p = config.Padding;

		// Both buttons are two button widths wide and 1.5 button heights tall, placed in the
		// bottom corners inset by the padding.
		if (GUI.Button(new Rect(config.Padding, _WindowRect.height - p - h, w, h), string.Empty, _YesStyle))
		{
			// Subscribers are notified before Hide pops the gesture context.
			OnReceiveMessage(this, new GuiCommunicator.FinishMessage());
			Hide();
		}
		if (GUI.Button(new Rect(_WindowRect.width - w - p, _WindowRect.height - p - h, w, h), string.Empty, _NoStyle))
		{
			Hide();
		}
	}
}
