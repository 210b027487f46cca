/*
 * Pulses the skip indicator's background while the panel is active.
 */
using UnityEngine;


class NSkipDialog : MonoBehaviour {

	const int FRAME_LIMIT=360;

	static NSkipDialog _Instance;
	int _Frame;

	public GameObject NguiObject;
	public UISprite NguiBackground;

	public static NSkipDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(NSkipDialog)) as NSkipDialog;
		}
		return _Instance;
	}

	public void Show() {
		NguiObject.SetActive(true);
	}

	public void Hide() {
		NguiObject.SetActive(false);
	}

	// message handlers
	void Update() {
		if (!NguiObject.activeSelf) return;
		// _Frame is an angle in degrees stepping 10 per frame, so the grey level swings between
		// 0.25 and 0.75 once every 36 frames.
		float sin=Mathf.Sin(_Frame*Mathf.PI/180f);
		float rgb=sin/4f+0.5f;
		NguiBackground.color=new Color(rgb,rgb,rgb);
		_Frame+=10;
		_Frame=_Frame%FRAME_LIMIT;
	}

}
