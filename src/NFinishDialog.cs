/*
 * A finish confirmation dialog built on NGUI that adds a "Finish" gesture layer while it is open.
 * Yes sends a FinishMessage to StoryHandler and No just closes the dialog.
 */
using UnityEngine;

internal class NFinishDialog : MonoBehaviour {
	private static NFinishDialog _Instance;
	public GameObject NguiObject;
	public static NFinishDialog Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(NFinishDialog)) as NFinishDialog;
		}
		return _Instance;
	}
	public void Show() {
		VGesture.Singleton().Push("Finish");
		NguiObject.SetActive(true);
	}
	/// <summary>
	/// Pops the layer pushed by Show, so every Hide should follow a Show.
	/// </summary>
	public void Hide() {
		NguiObject.SetActive(false);
		VGesture.Singleton().Pop();
	}
	public void OnYes() {
		StoryHandler ss=StoryHandler.Singleton();
		ss.OnReceiveMessage(this,new GuiCommunicator.FinishMessage());
		Hide();
	}
	public void OnNo() {
		Hide();
	}
}
