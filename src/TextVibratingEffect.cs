/*
 * Shakes the text dialog's text area sideways with a decaying four-cycle sine whose amplitude is
 * 1% of the screen width. When the run ends, it restores the rect saved at On.
 */
using UnityEngine;

class TextVibratingEffect : MonoBehaviour
{
	private enum StepCode { Off, On }
	private const int STEP_MAX = 60;

	public static TextVibratingEffect Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(TextVibratingEffect)) as TextVibratingEffect; }
		return _Instance;
	}
	private static TextVibratingEffect _Instance;

	StepCode _Step = StepCode.Off;
	int _StepCount = 0;
	NTextDialog _TextDialog = null;
	Rect _OriginRect;

	public void On()
	{
		// A repeated On during a shake is ignored, so the saved rect stays the undisplaced one.
		if(_Step == StepCode.On) { return; }
		_TextDialog = NTextDialog.Singleton();
		_OriginRect = _TextDialog.TextAreaRect;

		_Step = StepCode.On;
		_StepCount = 0;
	}

	public void Off()
	{
		if (_Step == StepCode.Off) { return; }
		_Step = StepCode.Off;
		_TextDialog.TextAreaRect = _OriginRect;
	}

	void Update()
	{
		if(_Step == StepCode.On)
		{
			//	テキスト文字を振動させる。sin波
			_StepCount ++;
			float rate = (float)_StepCount / STEP_MAX;
			// On a 1280-pixel-wide screen the amplitude starts near 12.8 pixels and decays to zero
			// as the rate reaches 1.
			float da = Screen.width * 0.01f * Mathf.Sin(rate * Mathf.PI * 2.0f * 4) * (1.0f - rate * rate);
			Rect tr = _OriginRect;
			tr.x = tr.x + da;
			_TextDialog.TextAreaRect = tr;
			if (_StepCount > STEP_MAX) { Off(); }
		}
	}
}
