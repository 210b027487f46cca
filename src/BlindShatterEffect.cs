/*
 * Slides two blind objects sideways over a fixed number of frames. A counter rises to STEP_MAX
 * while going out and falls to zero while going in. Out and In ignore the call when the effect is
 * already moving or resting in that direction. OutSoon and InSoon force the state and place the
 * counter at its far end, so the next Update finishes the move at once. Start calls InSoon, so the
 * blinds settle at their count-zero positions on the first frame.
 */
using UnityEngine;

public class BlindShatterEffect : MonoBehaviour
{
	private enum StepCode { DoneOut=0, DoneIn=1, DoingOut=2, DoingIn=3 }
	private const int STEP_MAX = 18;
	private const int OPEN_MAX = 12;

	public static BlindShatterEffect Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(BlindShatterEffect)) as BlindShatterEffect; }
		return _Instance;
	}

	private static BlindShatterEffect _Instance;

	public GameObject BlindL ;
	public GameObject BlindR ;

	private StepCode _Step = StepCode.DoneIn;
	private int _StepCount = 0;

	public bool IsOn() { return (_Step == StepCode.DoingIn || _Step == StepCode.DoingOut); }

	public void Out()
	{
		if (_Step == StepCode.DoingOut || _Step == StepCode.DoneOut) { return; }
		_Step = StepCode.DoingOut;
		_StepCount = 0;
	}
	public void OutSoon()
	{
		_Step = StepCode.DoingOut;
		_StepCount = STEP_MAX;
	}

	public void In()
	{
		if (_Step == StepCode.DoingIn || _Step == StepCode.DoneIn) { return; }
		_Step = StepCode.DoingIn;
		_StepCount = STEP_MAX;
	}
	public void InSoon()
	{
		_Step = StepCode.DoingIn;
		_StepCount = 0;
	}

	void Start()
	{
		InSoon();
	}

	void Update()
	{
		if (_Step == StepCode.DoneIn || _Step == StepCode.DoneOut) { return; }

		//	Out側、In側に、それぞれカウンタをインクリメントまたはデクリメントする。
		if (_Step == StepCode.DoingOut)
		{
			_StepCount ++;
			if (_StepCount >= STEP_MAX)
			{
				_Step = StepCode.DoneOut;
				_StepCount = STEP_MAX;
			}
		}
		else if (_Step == StepCode.DoingIn)
		{
			_StepCount --;
			if (_StepCount <= 0)
			{
				_Step = StepCode.DoneIn;
				_StepCount = 0;
			}
		}

		//	それぞれの値がランプ状に変化している時に、
		//	0.0〜1.0に正規化して座標移動を計算する。
		float rate = (float)_StepCount / OPEN_MAX;
		if (rate > 1.0f) { rate = 1.0f; }
		SetX(BlindL, rate - 0.5f);
		SetX(BlindR, (1.5f - rate));
	}

	void SetX(GameObject o, float x)
	{
		Vector3 pos = o.transform.position;
		pos.x = x;
		o.transform.position = pos;
	}
}
