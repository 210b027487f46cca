/*
 * Shakes three character objects sideways together with a decaying sine offset for about a
 * second's worth of frames. It then restores the x positions captured in Start.
 */
using UnityEngine;

class CharacterVibratingEffect : MonoBehaviour
{
	private enum StepCode { Off, On }
	private const int STEP_MAX = 60;

	public static CharacterVibratingEffect Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(CharacterVibratingEffect)) as CharacterVibratingEffect; }
		return _Instance;
	}
	private static CharacterVibratingEffect _Instance;

	StepCode _Step = StepCode.Off;
	int _StepCount = 0;
	public GameObject CharacterLeft;
	public GameObject CharacterCenter;
	public GameObject CharacterRight;
	private float _Left;
	private float _Center;
	private float _Right;

	void Start()
	{
		_Left = CharacterLeft.transform.position.x;
		_Center = CharacterCenter.transform.position.x;
		_Right = CharacterRight.transform.position.x;
	}

	public void On()
	{
		// Calling On during a shake restarts the count without restoring positions first.
		_StepCount = 0;
		_Step = StepCode.On;
	}

	public void Off()
	{
		if (_Step == StepCode.Off) { return; }
		SetX(CharacterLeft, _Left);
		SetX(CharacterCenter, _Center);
		SetX(CharacterRight, _Right);
		_Step = StepCode.Off;
	}

	void SetX(GameObject o, float x)
	{
		Vector3 pos = o.transform.position;
		pos.x = x;
		o.transform.position = pos;
	}

	void Update()
	{
		if (_Step == StepCode.Off) { return; }

		//	サイン波で描画位置を変化させ振動させている
		float rate = (float)_StepCount / STEP_MAX;
		// The offset makes four full oscillations over the run, with amplitude 0.05 scaled by (1 -
		// rate²). At rate 0.25 the sine term is sin(2π) = 0 and the envelope is 0.9375.
		float da = (0.05f * Mathf.Sin(Mathf.PI * 2.0f * 4 * rate) * (1.0f - rate * rate));
		SetX(CharacterLeft, _Left + da);
		SetX(CharacterCenter, _Center + da);
		SetX(CharacterRight, _Right + da);
		_StepCount ++;
		// The run ends once the count passes 60, so 61 offsets are applied before Off puts the
		// characters back.
		if (_StepCount > STEP_MAX) { Off(); }
	}
}
