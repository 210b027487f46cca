/*
 * Shows story text with a typewriter effect and a fade-out. Write or WriteByStreming set the whole
 * text, Update reveals a growing prefix of it and counts down the hide fade, and OnGUI draws the
 * result with a black outline. _TextCount is shared by the reveal and the completion checks, so
 * callers can finish the text early through ShowFullText.
 */
using UnityEngine;


class NTextDialog : MonoBehaviour {

	enum StepStatus {Hidden,Shown,Hiding}

	const float STEP_LIMIT=5f;

	static NTextDialog _Instance;
	StepStatus _Step;
	float _StepCount;
	string _Text;
	string _WholeText;
	float _TextCount;
	int[] _Biases;
	bool _IsStremDone;

	public UISprite TextBackground;
	public Rect TextAreaRect;
	public GUIStyle FontStyle;
	public float StreamWait=1.0f;
	public float StreamSpeed=1.0f;

	// methods
	public static NTextDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(NTextDialog)) as NTextDialog;
		}
		return _Instance;
	}

	/// <summary>
	/// Counts as complete only after StreamWait more units have passed beyond the last character.
	/// </summary>
	public bool IsFullTextShown() {
		return _TextCount>=_WholeText.Length+StreamWait;
	}

	public bool IsShown() {
		return gameObject.activeSelf;
	}

	/// <summary>
	/// Returns whether the text was already complete; if not, jumps to the end, so one call
	/// finishes the text and a later call sees true.
	/// </summary>
	public bool ShowFullText() {
		bool b=_TextCount>=_WholeText.Length+StreamWait;
		if (!b) _TextCount=_WholeText.Length+StreamWait;
		return b;
	}

	// message handlers
	void Start() {
		NTextDialog.Singleton();
		Hide();
		Write(string.Empty);
		_Biases=new int[]{1,0,1,1,0,1,-1,1,-1,0,-1,-1,0,-1,1,-1};
	}

	public void SetBackgroundColor(Color color) {
		TextBackground.color=color;
	}

	/// <summary>
	/// Shows the text at once, though _Text changes only on the next Update, which copies the whole
	/// string.
	/// </summary>
	public void Write(string text) {
		_WholeText=text;
		_TextCount=_WholeText.Length;
		_IsStremDone=false;
	}

	/// <summary>
	/// For one-byte text, line breaks are inserted to fit TextAreaRect before streaming starts from
	/// an empty prefix.
	/// </summary>
	public void WriteByStreming(string text) {
		if (VGuiLabel.AreOneByteCharacters) {
			text=VGuiLabel.AddNewLine(TextAreaRect,text,FontStyle);
		}
		_WholeText=text;
		_TextCount=0;
		_IsStremDone=false;
	}

	public void SetBigFont(bool enable) {
		GuiConfig config=GuiConfig.Singleton();
		FontStyle.fontSize=enable?config.BigFontSize:config.FontSize;
	}

	public void Show() {
		FontStyle.font=GuiConfig.Singleton().DefaultFont;
		gameObject.SetActive(true);
		_Step=StepStatus.Shown;
		_StepCount=STEP_LIMIT;
	}

	/// <summary>
	/// Fades over five frames: Update lowers the count to zero, then HideSoon deactivates the
	/// object, which also stops Update.
	/// </summary>
	public void Hide() {
		_Step=StepStatus.Hiding;
		_StepCount=STEP_LIMIT;
	}

	public void HideSoon() {
		gameObject.SetActive(false);
		_Step=StepStatus.Hidden;
		_StepCount=0;
	}

	void Update() {
		_TextCount+=StreamSpeed;
		if (_Step==StepStatus.Hiding) {
			_StepCount-=1f;
			if (_StepCount<=0f) {
				HideSoon();
			}
		}
		if (!_IsStremDone) {
			// Reveals (int)_TextCount characters; at speed 1, a ten-character text is complete
			// after ten updates.
			_Text=_TextCount<_WholeText.Length?
				_WholeText.Substring(0,(int)_TextCount):
				_WholeText;
			_IsStremDone=_TextCount>=_WholeText.Length;
		}
	}

	void OnGUI() {
		if (!gameObject.activeSelf) return;
		if (NMenuDialog.Singleton().IsShown()) return;
		if (NHistoryDialog.Singleton().IsShown()) return;
		if (NOptionDialog.Singleton().IsShown()) return;
		if (NSelectorDialog.Singleton().IsShown()) return;
		// Skips drawing under any other open dialog. Alpha is the hide countdown divided by five,
		// so it stays 1 while shown.
		float alpha=_StepCount/STEP_LIMIT;
		GUIStyle fontStyle=new GUIStyle(FontStyle);
		fontStyle.normal.textColor=new Color(0f,0f,0f,alpha);
		// Draws the text eight times in black at the one-unit offsets paired in _Biases, then once
		// in white on top, giving an outline.
		for (int i=0;i<_Biases.Length;i+=2) {
			Rect rect=TextAreaRect;
			int dx=_Biases[i];
			int dy=_Biases[i+1];
			rect.xMin+=dx;
			rect.yMin+=dy;
			rect.xMax+=dx;
			rect.yMax+=dy;
			VGuiLabel.Show(rect,_Text,fontStyle);
		}
		GUIStyle textStyle=new GUIStyle(FontStyle);
		textStyle.normal.textColor=new Color(1f,1f,1f,alpha);
		VGuiLabel.Show(TextAreaRect,_Text,textStyle);
	}

}
