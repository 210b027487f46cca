/*
 * Shows which of the three auto speeds is active as an NGUI sprite that pulses in brightness. Show
 * keeps the given option object, and each press moves it to the next auto speed, sends it to
 * StoryHandler and updates the sprite.
 */
using UnityEngine;

internal class NAutoPlayDialog : MonoBehaviour {
	private const int FRAME_LIMIT=360;
	private static NAutoPlayDialog _Instance;
	private GuiCommunicator.OptionMessage _Option;
	public GameObject NguiObject;
	//速度ボタンの数、auto毎一致
	public UISprite Speed1;
	public UISprite Speed2;
	public UISprite Speed3;
	private int _Frame;
	public static NAutoPlayDialog Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(NAutoPlayDialog)) as NAutoPlayDialog;
		}
		return _Instance;
	}
	public void Show(GuiCommunicator.OptionMessage option) {
		// The object is kept by reference, so OnPress changes the caller's instance.
		_Option=option;
		SelectSpeedImage();
	}
	public void Hide() {
		NguiObject.SetActive(false);
	}
	public void OnPress() {
		StoryHandler ss=StoryHandler.Singleton();
		_Option.ChangeNextAuto();
		ss.OnReceiveMessage(this,_Option);
		SelectSpeedImage();
	}
	private void SelectSpeedImage() {
		NguiObject.SetActive(true);
		// Exactly one sprite is active for an auto speed; none is active for a manual speed or
		// Skip.
		Speed1.gameObject.SetActive(_Option.CurrentSpeed==GuiCommunicator.Speed.AutoLow);
		Speed2.gameObject.SetActive(_Option.CurrentSpeed==GuiCommunicator.Speed.AutoNormal);
		Speed3.gameObject.SetActive(_Option.CurrentSpeed==GuiCommunicator.Speed.AutoHigh);
	}
	void Update() {
		// _Frame is treated as degrees. Steps of 3 wrap at 360, so one pulse lasts 120 frames.
		float hue=Mathf.Sin(_Frame*Mathf.PI/180.0f);
		// Brightness ranges from 0.875 to 1.125. At frame 90 the sine is 1, which gives 1.125.
		float normalized=(hue/8.0f)+1;
		Color c=new Color(normalized,normalized,normalized);
		Speed1.color=c;
		Speed2.color=c;
		Speed3.color=c;
		_Frame+=3;
		_Frame=_Frame%FRAME_LIMIT;
	}
}
