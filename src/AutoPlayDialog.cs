/*
 * Shows a blinking speed button while auto-play is active and takes gestures on the rest of the
 * screen. Show pushes an "auto" gesture context and registers this behaviour. Tapping the button
 * moves the option to the next auto speed. A press outside the button hides the dialog and
 * switches the option back to manual. Both paths pass the updated option to StoryHandler.
 */
using UnityEngine;

public class AutoPlayDialog : VGesture.Behavior
{
	private const int FRAME_LIMIT = 360;

	public static AutoPlayDialog Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(AutoPlayDialog)) as AutoPlayDialog; }
		return _Instance;
	}

	private static AutoPlayDialog _Instance;
	public Texture2D Speed1Image;
	public Texture2D Speed2Image;
	public Texture2D Speed3Image;

	private VGesture _Gesture;
	private bool _IsShown = false;
	private int _Frame;

	private GuiCommunicator.OptionMessage _Option;
	private Rect _WindowRect;
	private Texture2D _Target;
	private GUIStyle _ButtonStyle;

	void Start()
	{
		_Gesture = VGesture.Singleton();

		GuiConfig config = GuiConfig.Singleton();
		float x = Screen.width * 0.8f;
		float y = Screen.height * 0.1f;
		float w = config.ButtonWidth * 2;
		// The height keeps the speed image's aspect ratio at a width of two buttons. The window is
		// centred 80% across and 10% down the screen.
		float h = Speed1Image.height * w / Speed1Image.width;
		_WindowRect = new Rect(x - w / 2, y - h / 2, w, h);
		_ButtonStyle = config.MakeButtonStyle(Speed1Image);
	}

	public void Show(GuiCommunicator.OptionMessage opt)
	{
		_Option = opt;
		SelectTarget();
		
		// Only the first Show pushes and registers. Later calls just refresh the option and the
		// image.
		if (!_IsShown)
		{
			_IsShown = true;
			_Gesture.Push("auto");
			_Gesture.Register(this);
		}
	}
	
	public void Hide()
	{
		if (_IsShown)
		{
			_IsShown = false;
			_Gesture.Pop();
		}
	}

	private Color GetBlink()
	{
		// _Frame runs 0, 3, …, 357 and is used as degrees. Brightness therefore swings between
		// 0.875 and 1.125 once every 120 updates.
		float dlt =Mathf.Sin(_Frame * Mathf.PI / 180.0f);
		float it =dlt / 8.0f + 1.0f;
		return new Color(it, it, it);
	}
	
	void Update()
	{
		_Frame += 3;
		_Frame = _Frame % AutoPlayDialog.FRAME_LIMIT;
	}

	void SelectTarget()
	{
		Texture2D t =null;
		// Any speed other than these three leaves the background null.
		if(_Option.CurrentSpeed == GuiCommunicator.Speed.AutoLow) { t =Speed1Image; }
		if(_Option.CurrentSpeed == GuiCommunicator.Speed.AutoNormal) { t =Speed2Image; }
		if(_Option.CurrentSpeed == GuiCommunicator.Speed.AutoHigh) { t =Speed3Image; }
		_ButtonStyle.normal.background =t;
	}

	public override bool HitTest(Vector3 pixelPos)
	{
		// Returns true outside the button, so presses on the button go to GUI.Button instead of
		// OnPressDown.
		return !_WindowRect.Contains(pixelPos);
	}

	public override void OnPressDown(VGesture.Action p)
	{
		Hide();

		StoryHandler handler =StoryHandler.Singleton();
		_Option.ChangeAuto2Manual();
		handler.OnReceiveMessage(this, _Option);
	}

	void ChangeSpeed()
	{
		_Option.ChangeNextAuto();
		SelectTarget();

		StoryHandler handler =StoryHandler.Singleton();
		handler.OnReceiveMessage(this, _Option);
	}

	void OnGUI()
	{
		if (_IsShown)
		{
			GUI.color =GetBlink();
			if (GUI.Button(_WindowRect, string.Empty, _ButtonStyle)) { ChangeSpeed(); }
		}
	}
}
