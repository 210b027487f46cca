/*
 * Presents up to seven choice buttons and takes the first press. It then fades the other buttons
 * out while the chosen one blinks, and finally reports the chosen index to StoryHandler. Show lays
 * out the buttons, the press handlers select, Update runs the fade frame by frame, Destory resets
 * state, and OnGUI draws each choice's text with IMGUI over its button. The step state, not the
 * panel's active flag, decides IsShown, so the dialog counts as shown during the fade.
 */
using UnityEngine;

using System.Collections.Generic;

class NSelectorDialog : MonoBehaviour {

	enum StepStatus {Hidden,Shown,Hiding}

	const int BUTTON_COUNT=7;
	const float ROW_HEIGHT=80f;
	const float STEP_LIMIT=60f;

	static NSelectorDialog _Instance;

	StepStatus _Step;
	int _SelectedIndex=-1;
	float _StepCount;
	Rect[] _TextRects=new Rect[BUTTON_COUNT];
	List<string> _Texts;

	public GameObject NguiObject;
	public GUIStyle FontStyle;
	public GameObject[] ButtonObjects=new GameObject[BUTTON_COUNT];

	// methods
	public static NSelectorDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(NSelectorDialog)) as NSelectorDialog;
		}
		return _Instance;
	}

	public bool IsShown() {
		return _Step!=StepStatus.Hidden;
	}

	// message handler
	void Start() {
		NSelectorDialog.Singleton();
		NguiObject.SetActive(false);
		FontStyle.font=GuiConfig.Singleton().DefaultFont;
	}

	/// <summary>
	/// Rows are centred vertically, 80 units apart: three entries place rows at y 80, 0 and -80.
	/// Only the first seven entries get a button; the rest are never drawn.
	/// </summary>
	public void Show(List<string> list) {
		_Texts=list;
		int count=list.Count;
		float height=ROW_HEIGHT*(count-1);
		float y=height/2f;
		for (int i=0;i<ButtonObjects.Length;i++) {
			GameObject obj=ButtonObjects[i].transform.parent.gameObject;
			if (i<list.Count) {
				obj.SetActive(true);
				Vector3 pos=obj.transform.localPosition;
				pos.y=y;
				obj.transform.localPosition=pos;
				UISprite sprite=ButtonObjects[i].GetComponent<UISprite>();
				sprite.color=new Color(1f,1f,1f,1f);
			}
			else {
				obj.SetActive(false);
			}
			y-=ROW_HEIGHT;
		}
		FontStyle.normal.textColor=new Color(0f,0f,0f,1f);
		NguiObject.SetActive(true);
		_Step=StepStatus.Shown;
		// Resets the guard so a new choice can be taken.
		_SelectedIndex=-1;
	}

	public void Hide() {
		_Step=StepStatus.Hiding;
		_StepCount=0f;
	}

	private void Destory() {
		for (int i=0;i<_TextRects.Length;i++) {
			_TextRects[i].width=0f;
		}
		_Step=StepStatus.Hidden;
		NguiObject.SetActive(false);
	}

	// message handlers
	public void OnPress0() {SelectChoice(0);}
	public void OnPress1() {SelectChoice(1);}
	public void OnPress2() {SelectChoice(2);}
	public void OnPress3() {SelectChoice(3);}
	public void OnPress4() {SelectChoice(4);}
	public void OnPress5() {SelectChoice(5);}
	public void OnPress6() {SelectChoice(6);}

	// methods
	void SelectChoice(int index) {
		if (_SelectedIndex>=0) return;
		_SelectedIndex=index;
		Hide();
		SoundEffectPlayer.Singleton().PlayOnSelect();
	}

	// message handlers
	void Update() {
		// The fade runs 61 frames as alpha goes from 0 to 1 in steps of 1/60. Unselected buttons
		// and the text fade out, while the selected button's alpha follows abs(sin(4πt)) and
		// blinks four times. If Hide was called with no choice made, the message carries -1.
		if (_Step!=StepStatus.Hiding) return;
		float alpha=_StepCount/STEP_LIMIT;
		for (int i=0;i<ButtonObjects.Length;i++) {
			UISprite sprite=ButtonObjects[i].GetComponent<UISprite>();
			if (i==_SelectedIndex) {
				sprite.color=new Color(1f,1f,1f,Mathf.Abs(Mathf.Sin(alpha*Mathf.PI*4f)));
			}
			else {
				sprite.color=new Color(1f,1f,1f,1f-alpha);
			}
		}
		FontStyle.normal.textColor=new Color(0f,0f,0f,1f-alpha);
		_StepCount+=1;
		if (_StepCount>STEP_LIMIT) {
			StoryHandler sh=StoryHandler.Singleton();
			GuiCommunicator.SelectMessage message=new GuiCommunicator.SelectMessage();
			message.SelectedIndex=_SelectedIndex;
			sh.OnReceiveMessage(this,message);
			Destory();
		}
	}

	void OnGUI() {
		if (!NguiObject.activeSelf) return;
		for (int i=0;i<ButtonObjects.Length;i++) {
			GameObject parent=ButtonObjects[i].transform.parent.gameObject;
			if (parent.activeSelf) {
				// Each rect is measured once, then reused until Destory zeroes the widths for the
				// next Show. Width is 1.9 times the horizontal gap between button and parent, and
				// height is a 25th of that. The y flip converts to IMGUI's top-left origin, and
				// the shared font size ends at the last measured height.
				if (_TextRects[i].width==0f) {
					Vector3 point0=Camera.current.WorldToScreenPoint(ButtonObjects[i].transform.position);
					Vector3 point1=Camera.current.WorldToScreenPoint(parent.transform.position);
					float w=(point1.x-point0.x)*1.9f;
					float h=w/25f;
					_TextRects[i]=new Rect(point0.x+w*0.05f,Screen.height-(point1.y+h/2f),w,h);
					FontStyle.fontSize=(int)h;
				}
				VGuiLabel.Show(_TextRects[i],_Texts[i],FontStyle);
			}
		}
	}

}
