/*
 * Turns an NGUI press into the OnPressDialog event. Only the press-down fires the event and
 * releases are ignored.
 */
using UnityEngine;

internal class NGameDialog : MonoBehaviour {
	private static NGameDialog _Instance;
	public delegate void PressHandler();
	public event PressHandler OnPressDialog;
	public static NGameDialog Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(NGameDialog)) as NGameDialog;
		}
		return _Instance;
	}
	void Start() {
	}
	public void OnPress(bool isDown) {
		if(isDown) {
			OnPressDialog();
		}
	}
}
