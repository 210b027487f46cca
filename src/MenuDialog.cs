/*
 * A side menu that slides in from the right screen edge and leaves a narrow strip visible while
 * hidden. Start connects every dialog's OnReceiveMessage, including its own, to StoryHandler, then
 * hides the menu. Update animates the window between its hidden and shown x over a fixed step
 * count, and a state machine tracks this: Show and Hide start a slide only from a resting state.
 * Each start of a slide sends a MenuMessage. The buttons open the option, history and finish
 * dialogs or send speed changes straight to StoryHandler.
 */
using UnityEngine;

public class MenuDialog : VGesture.Behavior {
	private static MenuDialog _Instance;
	protected int _StepCount;
	protected StepStatus _StepStatus;
	protected Rect _WindowRect;
	protected float _FitScale;
	protected VGesture _Gesture;
	/// <summary>
	/// Each slide takes 16 Update frames, steps 0 through 15.
	/// </summary>
	protected const float STEP_MAX=15; //number of steps for showing/hide effect
	protected const float RebaseX=39; //荷重分の余白を左に持たせることで幕の動きを表現する
	public event GuiCommunicator.ReceiveMessageHandler OnReceiveMessage;
	public static MenuDialog Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(MenuDialog)) as MenuDialog;
		}
		return _Instance;
	}
	public Texture2D BaseImage;
	public Texture2D OptionImage;
	public Texture2D SkipImage;
	public Texture2D AutoImage;
	public Texture2D HistoryImage;
	public Texture2D ExitImage;
	protected GUIStyle _DialogStyle;
	protected GUIStyle _PullStyle;
	protected GUIStyle _OptionStyle;
	protected GUIStyle _SkipStyle;
	protected GUIStyle _AutoStyle;
	protected GUIStyle _HistoryStyle;
	protected GUIStyle _ExitStyle;
	void Start() {
		_Gesture=VGesture.Singleton();
		_Gesture.Register(this);
		// For example, a 1000 pixel screen height with a 500 pixel image gives a scale of 2, which
		// doubles every image measurement.
		_FitScale=(float)Screen.height/BaseImage.height;
		float width=BaseImage.width*_FitScale;
		// The window starts just off the right edge until Update moves it.
		_WindowRect=new Rect(Screen.width,0,width,Screen.height);
		GuiConfig conf=GuiConfig.Singleton();
		_DialogStyle=conf.MakeWindowStyle(BaseImage);
		_PullStyle=conf.MakeButtonStyle(null);
		_OptionStyle=conf.MakeButtonStyle(OptionImage);
		_SkipStyle=conf.MakeButtonStyle(SkipImage);
		_AutoStyle=conf.MakeButtonStyle(AutoImage);
		_HistoryStyle=conf.MakeButtonStyle(HistoryImage);
		_ExitStyle=conf.MakeButtonStyle(ExitImage);
		StoryHandler storyHandler=StoryHandler.Singleton();
		OptionDialog od=OptionDialog.Singleton();
		od.OnReceiveMessage+=storyHandler.OnReceiveMessage;
		HistoryDialog hs=HistoryDialog.Singleton();
		hs.OnReceiveMessage+=storyHandler.OnReceiveMessage;
		FinishDialog fd=FinishDialog.Singleton();
		fd.OnReceiveMessage+=storyHandler.OnReceiveMessage;
		OnReceiveMessage+=storyHandler.OnReceiveMessage;
		// Shown is the enum's first member, so _StepStatus starts as Shown and this call goes
		// through.
		HideSoon();
	}
	/// <summary>
	/// Shown is listed first, which makes it the default value of _StepStatus.
	/// </summary>
	protected enum StepStatus { Shown,Hidden,Showing,Hiding }
	public bool IsShown() {
		return _StepStatus==StepStatus.Shown;
	}
	protected float _ShownX { 
		// The whole scaled image is on screen.
		get { return
				Screen.width-BaseImage.width*_FitScale; }
	}
	protected float _HiddenX { 
		// Only the RebaseX strip, scaled, stays visible; at scale 2 that is 78 pixels.
		get { return Screen.width-RebaseX*_FitScale; }
	}
	public int X { get { return (int)_WindowRect.x; } }
	public void Show() {
		// Calls during a slide are ignored, and Hide likewise needs Shown.
		if(_StepStatus!=StepStatus.Hidden) return;
		_StepCount=0;
		_StepStatus=StepStatus.Showing;
		GuiCommunicator.MenuMessage m=new GuiCommunicator.MenuMessage();
		m.IsShown=true;
		OnReceiveMessage(this,m);
	}
	public void Hide() {
		if(_StepStatus!=StepStatus.Shown) return;
		_StepCount=0;
		_StepStatus=StepStatus.Hiding;
		GuiCommunicator.MenuMessage m=new GuiCommunicator.MenuMessage();
		m.IsShown=false;
		OnReceiveMessage(this,m);
	}
	//StoryHandlerにてTextBox.IsActivatingの判定をしていて、
	//一瞬だけ表示すると影響が出るので小細工して表示。
	//位置などは気にせず即放置する(Hide)のでゲーム進行に影響なし
	public void HideSoon() {
		if(_StepStatus!=StepStatus.Shown) return;
		// Starting at step 12 leaves four frames (12 to 15) before the menu is Hidden.
		_StepCount=12;
		_StepStatus=StepStatus.Hiding;
		GuiCommunicator.MenuMessage m=new GuiCommunicator.MenuMessage();
		m.IsShown=false;
		OnReceiveMessage(this,m);
	}
	private void SetX(float x) {
		Rect r=_WindowRect;
		r.x=x;
		_WindowRect=r;
	}
	void Update() {
		if(_StepStatus==StepStatus.Showing||_StepStatus==StepStatus.Hiding) {
			// Runs from 0 up to 1 at step 15.
			float range=_StepCount/STEP_MAX;
			float width=_HiddenX-_ShownX;
			if(_StepStatus==StepStatus.Showing) {
				// Cos goes from 1 to 0, so the window moves from _HiddenX at step 0 to _ShownX at
				// step 15.
				SetX((width)*Mathf.Cos((Mathf.PI*range)/2)+(_ShownX));
			}
			if(_StepStatus==StepStatus.Hiding) {
				// Sin goes from 0 to 1, so the window moves from _ShownX out to _HiddenX.
				SetX((width)*Mathf.Sin((Mathf.PI*range)/2)+(_ShownX));
			}
			_StepCount++;
			// The state changes on the frame after step 15 is drawn.
			if(_StepCount>STEP_MAX) {
				if(_StepStatus==StepStatus.Showing) {
					_StepStatus=StepStatus.Shown;
				}
				if(_StepStatus==StepStatus.Hiding) {
					_StepStatus=StepStatus.Hidden;
				}
			}
		}
	}
	void OnGUI() {
		// Drawn every frame in every state; the group clips the buttons to the window.
		GUI.BeginGroup(_WindowRect,_DialogStyle);
		DrawComponents(0);
		GUI.EndGroup();
	}
	public override bool HitTest(Vector3 pixelPos) {
		float onHit=RebaseX*_FitScale;
		// A band centered on the window's left edge, twice the visible strip wide, covering the
		// top quarter of the screen.
		return new Rect(_WindowRect.x-onHit,_WindowRect.y,onHit*2,Screen.height/4).Contains(pixelPos);
	}
	public override void OnPressDown(VGesture.Action swipe) {
		// A press during a slide does nothing.
		if(_StepStatus==StepStatus.Hidden) Show();
		else if(_StepStatus==StepStatus.Shown) Hide();
	}
	public override void OnSwipe(VGesture.Action swipe) {
		if(swipe.DeltaPosition.x>0) {
			Hide();
		}
	}
	/// <summary>
	/// x skips the left strip, so the buttons sit in the part that only shows when the menu is
	/// open.
	/// </summary>
	void DrawComponents(int wid) {
		StoryHandler ss=StoryHandler.Singleton();
		float x=RebaseX*_FitScale;
		float y=Screen.height*0.01f;
		//Option
		if(GUI.Button(MakeButtonRect(ref x,ref y,OptionImage),string.Empty,_OptionStyle)) {
			Hide();
			OptionDialog.Singleton().Show(ss.Option);
		}
		//Skip
		if(GUI.Button(MakeButtonRect(ref x,ref y,SkipImage),string.Empty,_SkipStyle)) {
			// Sends a copy to StoryHandler directly rather than through the event, and leaves the
			// menu open.
			GuiCommunicator.OptionMessage m=ss.Option.Clone();
			m.CurrentSpeed=GuiCommunicator.Speed.Skip;
			ss.OnReceiveMessage(this,m);
			SkipDialog.Singleton().Show();
		}
		//Auto
		if(GUI.Button(MakeButtonRect(ref x,ref y,AutoImage),string.Empty,_AutoStyle)) {
			GuiCommunicator.OptionMessage m=ss.Option.Clone();
			// Has no effect when the speed is already auto or Skip.
			m.ChangeManual2Auto();
			ss.OnReceiveMessage(this,m);
		}
		//History
		if(GUI.Button(MakeButtonRect(ref x,ref y,HistoryImage),string.Empty,_HistoryStyle)) {
			Hide();
			// The history list is passed by reference.
			HistoryDialog.Singleton().Show(ss.PlayerHistory);
		}
		//Exit
		if(GUI.Button(MakeButtonRect(ref x,ref y,ExitImage),string.Empty,_ExitStyle)) {
			FinishDialog.Singleton().Show();
		}
	}
	private Rect MakeButtonRect(ref float x,ref float y,Texture2D i) {
		// Stacks the buttons downward: y moves by each image's scaled height while x stays fixed.
		Rect r=new Rect(x,y,i.width*_FitScale,i.height*_FitScale);
		y+=i.height*_FitScale;
		return r;
	}
}
