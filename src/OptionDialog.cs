/*
 * Shows an IMGUI modal window for two options, the back-board transparency and vibration, editing
 * a clone of the message passed to Show. Show also pushes an "option" gesture context once and
 * rebuilds the styles; Hide saves the clone and pops that context. OnGUI draws the mask and window
 * each frame, and DrawComponents lays out its rows top to bottom. Closing the window raises
 * OnReceiveMessage with the edited clone before hiding.
 */
using UnityEngine;


public class OptionDialog : MonoBehaviour {

	static OptionDialog _Instance;
	VGesture _Gesture;
	bool _IsShown;
	Rect _WindowRect;
	float _Transparent;
	GuiCommunicator.OptionMessage _Message;

	public GUIStyle SliderStyle;
	public GUIStyle SliderThumbStyle;

	public Texture2D DialogImage;
	public Texture2D BarImage;
	public Texture2D CloseButtonImage;
	public Texture2D OnImage;
	public Texture2D OffImage;
	public Texture2D SliderLabelImage;
	public Texture2D VibrateLabelImage;
	public Texture2D PreviewLabelImage;
	public Texture2D PreviewBorderImage;
	public Texture2D PreviewImage;

	private GUIStyle _DialogStyle;
	private GUIStyle _BarStyle;
	private GUIStyle _CloseStyle;
	private GUIStyle _OnStyle;
	private GUIStyle _OffStyle;
	private GUIStyle _SliderLabelStyle;
	private GUIStyle _VibrateLabelStyle;
	private GUIStyle _PreviewLabelStyle;
	private GUIStyle _PreviewBorderStyle;
	private GUIStyle _PreviewStyle;

	public static OptionDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(OptionDialog)) as OptionDialog;
		}
		return _Instance;
	}

	public event GuiCommunicator.ReceiveMessageHandler OnReceiveMessage;

	void Start() {
		_Gesture=VGesture.Singleton();
		// The window fills the middle three quarters of the screen and is sized once at start.
		_WindowRect=new Rect(
			Screen.width/8,Screen.height/8,
			Screen.width*3/4,Screen.height*3/4);
	}

	/// <summary>
	/// Keeps the texture's aspect at height h: a 200 by 50 texture at h 40 gives width 160.
	/// </summary>
	private Rect MakeFitRect(float x,float y,float h,Texture2D t) {
		return new Rect(x,y,h/t.height*t.width,h);
	}

	/// <summary>
	/// _IsShown guards the gesture push so repeated Show calls don't stack contexts, while the
	/// message and styles are replaced on each call.
	/// </summary>
	public void Show(GuiCommunicator.OptionMessage om) {
		if (!_IsShown) {
			_IsShown=true;
			_Gesture.Push("option");
		}
		// Edits go to a clone, and the caller's message stays unchanged until the close event
		// hands the clone back.
		_Message=om.Clone();
		_Transparent=om.BackBoardColor.a;
		GuiConfig config=GuiConfig.Singleton();
		_DialogStyle=config.MakeWindowStyle(DialogImage);
		_BarStyle=config.MakeLabelStyle(BarImage);
		_CloseStyle=config.MakeButtonStyle(CloseButtonImage);
		_OnStyle=config.MakeButtonStyle(OnImage);
		_OffStyle=config.MakeButtonStyle(OffImage);
		_SliderLabelStyle=config.MakeLabelStyle(SliderLabelImage);
		_VibrateLabelStyle=config.MakeLabelStyle(VibrateLabelImage);
		_PreviewLabelStyle=config.MakeLabelStyle(PreviewLabelImage);
		_PreviewBorderStyle=config.MakeBoxStyle(PreviewBorderImage);
		_PreviewStyle=config.MakeBoxStyle(PreviewImage);
		// The slider thumb on the shared default skin is squared to the button height.
		float hh=(float)config.ButtonHeight;
		config.SkinDefault.horizontalSliderThumb.fixedHeight=hh;
		config.SkinDefault.horizontalSliderThumb.fixedWidth=hh;
	}

	public void Hide() {
		if (_IsShown) {
			// Saving happens only while the dialog is open, and before the gesture context is
			// popped.
			_Message.Save();
			_IsShown=false;
			_Gesture.Pop();
		}
	}

	void OnGUI() {
		if (!_IsShown) return;
		GuiConfig.Singleton().GuiDrawBackMask();
		_WindowRect=GUI.ModalWindow(0,_WindowRect,
			DrawComponents,
			string.Empty,_DialogStyle);
	}

	/// <summary>
	/// y advances row by row: the title bar, the slider and preview labels, the slider beside a
	/// preview box, the vibrate label, then the On and Off buttons.
	/// </summary>
	void DrawComponents(int wid) {
		GuiConfig config=GuiConfig.Singleton();
		float bh=config.ButtonHeight;
		float bw=config.ButtonWidth;
		float cbs=config.CloseButtonSize;
		float p=config.Padding*3;
		float s=config.Space*2;
		float y=config.Padding;
		GUI.Label(new Rect(
			0,y,_WindowRect.width,config.ButtonHeight),
			string.Empty,_BarStyle);
		if (GUI.Button(new Rect(
			_WindowRect.width-cbs,0,cbs,cbs),
			string.Empty,_CloseStyle) ) {
			// Only the alpha from the slider is carried; the colour is set to black.
			_Message.BackBoardColor=new Color(0,0,0,_Transparent);
			OnReceiveMessage(this,_Message);
			Hide();
			SoundEffectPlayer.Singleton().PlayOnBack();
		}
		y+=bh+s;
		float x2=p+_WindowRect.width/2f-bw;
		Rect sliderRect=MakeFitRect(p,y,bh,SliderLabelImage);
		Rect previewRect=MakeFitRect(x2+bw/3,y+bh/2,bh/2,PreviewLabelImage);
		GUI.Label(sliderRect,string.Empty,_SliderLabelStyle);
		GUI.Label(previewRect,string.Empty,_PreviewLabelStyle);
		y+=sliderRect.height;
		// The preview box is tinted with the chosen transparency through the background colour.
		// That colour is restored afterwards so later controls draw normally.
		Color bk=GUI.backgroundColor;
		_Transparent=GUI.HorizontalSlider(new Rect(p,y,bw*2,bh),_Transparent,0f,1f,config.SkinDefault.horizontalSlider,config.SkinDefault.horizontalSliderThumb);
		GUI.Box(new Rect(x2,y,bw*2,bh),string.Empty,_PreviewBorderStyle);
		GUI.backgroundColor=new Color(0,0,0,_Transparent);
		GUI.Box(new Rect(x2,y,bw*2,bh),string.Empty,_PreviewStyle);
		GUI.backgroundColor=bk;
		y+=bh+s;
		Rect vibLabRect=MakeFitRect(p,y,bh,VibrateLabelImage);
		GUI.Label(vibLabRect,string.Empty,_VibrateLabelStyle);
		y+=vibLabRect.height;
		Color onColor;
		Color offColor;
		// The current setting's button is tinted reddish and the other grey.
		if (_Message.EnableVibrate) {
			onColor=new Color(0.7f,0.5f,0.5f);
			offColor=new Color(0.4f,0.4f,0.4f);
		}
		else {
			onColor=new Color(0.4f,0.4f,0.4f);
			offColor=new Color(0.7f,0.5f,0.5f);
		}
		Rect onLabRect=MakeFitRect(p,y,bh,OnImage);
		Rect offLabRect=MakeFitRect(p+s+onLabRect.width,y,bh,OffImage);
		bk=GUI.color;
		GUI.color=onColor;
		if (GUI.Button(onLabRect,string.Empty,_OnStyle)) {
			_Message.EnableVibrate=true;
			// Vibrates at once as feedback when turning vibration on.
			Handheld.Vibrate();
		}
		GUI.color=offColor;
		if (GUI.Button(offLabRect,string.Empty,_OffStyle)) {
			_Message.EnableVibrate=false;
		}
		GUI.color=bk;
	}

}
