/*
 * Flashes by moving this object's y between 1.5 and 0.5 for 12 updates. It then stops and leaves
 * the object at 1.5.
 */
using UnityEngine;

public class FlashEffect : MonoBehaviour
{
	public static FlashEffect Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(FlashEffect)) as FlashEffect; }
		return _Instance;
	}

	private enum StepCode { Off, On }
	private const int STEP_MAX = 12;

	private static FlashEffect _Instance;

	private StepCode _Step = StepCode.Off;
	private int _StepCount = 0;

	public void On()
	{
		_Step = StepCode.On;
		_StepCount = 0;
	}

	public void Off()
	{
		_Step = StepCode.Off;
	}

	void Start()
	{
	}

	void Update()
	{
		if (_Step == StepCode.Off) { return; }

		//	STEP_MAXのループ内で、点滅を制御する。
		if (_StepCount % 4 == 2) { SetY(0.5f); }
		else { SetY(1.5f); }

		_StepCount ++;
		if (_StepCount >= STEP_MAX) { Off(); }
	}

	void SetY(float y)
	{
		Vector3 pos = this.transform.position;
		pos.y = y;
		this.transform.position = pos;
	}


}
