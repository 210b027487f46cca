/*
 * Shows a pageable history of text entries over an NGUI panel. Show takes the list and opens at
 * its last entry. The previous and next handlers, and a horizontal drag, step the index through
 * UpdateText. OnGUI draws the current entry with IMGUI in a rectangle measured from the panel's
 * widgets. The NGUI object's active flag is the shown state that both IsShown and OnGUI read.
 */
using UnityEngine;

using System.Collections.Generic;

class NHistoryDialog : MonoBehaviour {

	static NHistoryDialog _Instance;
	List<string> _Texts;
	int _TextsIndex;
	bool _IsSwiped = true;
	string _Current;

	public GameObject NguiObject;
	public GameObject NguiPrevious;
	public GameObject NguiNext;
	public UILabel LabelComponent;
	public GUIStyle FontStyle;

	Rect _LabelRect;

	// methods
	public static NHistoryDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(NHistoryDialog)) as NHistoryDialog;
		}
		return _Instance;
	}

	public bool IsShown() {
		return NguiObject.activeSelf;
	}

	// message handler
	void Start() {
		NHistoryDialog.Singleton();
		Hide();
		LabelComponent.text=string.Empty;
	}

	public void Show(List<string> texts) {
		FontStyle.font=GuiConfig.Singleton().DefaultFont;
		NguiObject.SetActive(true);
		_Texts=texts;
		UpdateText(texts.Count-1);
	}

	public void Hide() {
		NguiObject.SetActive(false);
	}

	/// <summary>
	/// Clamps the index into the list and hides the previous or next button at either end. With an
	/// empty list the index ends at -1, the lookup throws, and the catch leaves the label empty.
	/// </summary>
	void UpdateText(int index) {
		if (index<0) index=0;
		if (index>=_Texts.Count) index=_Texts.Count-1;
		_TextsIndex=index;
		if (_TextsIndex==0) {
			NguiPrevious.SetActive(false);
		}
		else {
			NguiPrevious.SetActive(true);
		}
		if (_TextsIndex==_Texts.Count-1) {
			NguiNext.SetActive(false);
		}
		else {
			NguiNext.SetActive(true);
		}
		try {
			_Current=_Texts[index];
		}
		catch {
			_Current=string.Empty;
		}
	}

	public void OnPrevious() {
		UpdateText(_TextsIndex-1);
	}

	public void OnNext() {
		UpdateText(_TextsIndex+1);
	}

	public void OnClose() {
		Hide();
	}

	void OnGUI() {
		if (!NguiObject.activeSelf) return;
		// The rectangle is measured once, while its width is still zero, and reused afterwards.
		// Its height is twice the vertical screen gap between the label and the previous button,
		// and its width is 85% of the gap between the two buttons. A height of 240 gives font size
		// 20.
		if (_LabelRect.width==0f) {
			Vector3 point0=Camera.current.WorldToScreenPoint(LabelComponent.gameObject.transform.position);
			Vector3 point1=Camera.current.WorldToScreenPoint(NguiPrevious.transform.position);
			Vector3 point2=Camera.current.WorldToScreenPoint(NguiNext.transform.position);
			float w=(point2.x-point1.x)*0.85f;
			float h=(point0.y-point1.y)*2f;
			_LabelRect=new Rect(point0.x,point0.y-h,w,h);
			FontStyle.fontSize=(int)(h/12f);
		}
		VGuiLabel.Show(_LabelRect,_Current,FontStyle);
	}

	public void OnPress(bool isDown) {
		if (isDown) {
		    _IsSwiped=false;
		}
	}

	/// <summary>
	/// _IsSwiped is cleared on each press and set by the first drag event, so one press turns at
	/// most one page; drags before any press are ignored.
	/// </summary>
	public void OnDrag(Vector2 delta) {
		if (_IsSwiped) return;
		_IsSwiped=true;
		// A right drag past 5 pages back, a left drag past -5 forward; shorter drags do nothing.
		if (delta.x>5f) OnPrevious();
		if (delta.x<-5f) OnNext();
	}

}
