/*
 * Animates an NGUI loading spinner: while its panel is active, Update advances an angle and turns
 * the sprite in 45-degree steps.
 */
using UnityEngine;


class NLoadingDialog : MonoBehaviour {

	const int ANGLE_LIMIT=360;

	static NLoadingDialog _Instance;
	int _Angle;

	public GameObject NguiObject;
	public UISprite Image;

	// methods
	public static NLoadingDialog Singleton() {
		if (_Instance == null) {
			_Instance=FindObjectOfType(typeof(NLoadingDialog)) as NLoadingDialog;
		}
		return _Instance;
	}

	bool _IsShown=true;

	// message handlers
	void Start() {
		Hide();
	}

	// methods
	public void Show() {
		NguiObject.SetActive(true);
	}

	public void Hide() {
		NguiObject.SetActive(false);
	}

	// message handlers
	void Update() {
		if (!NguiObject.activeSelf) return;
		// The angle gains 9 per frame and wraps at 360. The integer division below snaps it, so 99
		// gives 90 and the sprite moves once every five frames.
		_Angle+=9;
		_Angle=_Angle%ANGLE_LIMIT;
		Vector3 eular=Image.transform.localRotation.eulerAngles;
		eular.z=(_Angle/45)*45;
		Image.transform.localRotation=Quaternion.Euler(eular);
	}

}
