/*
 * Routes single-finger touches to registered Behavior components through a stack of layers, and
 * only the top layer receives hits. Start pushes the base layer that Pop never removes, so
 * registration works only after Start. When a touch begins, the hit target with the highest
 * transform z becomes the current Action; movement and release then decide between a swipe and a
 * press-up, and any frame without exactly one touch discards the Action.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Gestureを管理する
/// </summary>
public class VGesture: MonoBehaviour
{

	private static VGesture _Instance;

	private Action _ActionObject;

	private Stack<Layer> _Layers = new Stack<Layer>();

	/// <summary>
	/// このコンポーネントをつけたオブジェクトを取得する
	/// </summary>
	public static VGesture Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType(typeof(VGesture)) as VGesture;
		}
		return _Instance;
	}

	/// <summary>
	/// 新たなレイヤーを積む
	/// </summary>
	public void Push(string name)
	{
		_Layers.Push(new Layer(name));
	}

	/// <summary>
	/// メインを除く一番うえのレイヤーを削除する
	/// </summary>
	public void Pop()
	{
		// Keeps the base layer, so once Start has run, the Peek in _Targets always finds a layer.
		if (_Layers.Count > 1) {
			_Layers.Pop();
		}
	}

	/// <summary>
	/// インスタンスを入れる箱を取得する
	/// </summary>
	private List<Behavior> _Targets {
		get {
			return _Layers.Peek().Behaviors;
		}
	}	

	/// <summary>
	/// タスクを登録する
	/// </summary>
	public void Register(Behavior b)
	{
		_Targets.Add(b);
	}

	/// <summary>
	/// タスクの登録を解除する
	/// </summary>
	public void Unregister(Behavior b)
	{
		// Removes the behavior from every layer, not just the top, so it is dropped even when
		// registered under a lower layer.
		foreach (var it in _Layers) {
			it.Behaviors.Remove(b);
		}
	}

	public string PrintStack(string s)
	{
		foreach (var it in _Layers) {
			s += it.Name + ";";
		}
		print(s);
		return s;
	}

	private void ClearObjects()
	{
		_ActionObject = null;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Start()
	{
		Push("main");
	}

	/// <summary>
	/// タッチの処理
	/// </summary>
	public void Update()
	{
		if (Input.touchCount == 1) {
			HandleOneTouch(new MyTouch(Input.touches[0]));
		} else {
			ClearObjects();
		}
	}

	/// <summary>
	/// 1本指でのタッチの処理
	/// </summary>
	private void HandleOneTouch(MyTouch t)
	{
		if (t == null) {
			return;
		}

		if (t.Phase == TouchPhase.Began) {
			foreach (var it in _Targets) {
				if (it.HitTest(t.GetPixelPosition())) {
					// Among all top-layer hits the largest z wins, and on equal z the one
					// registered earlier stays.
					if (_ActionObject == null) {
						_ActionObject = new Action(it, t.Position);
					} else {
						var i = new Action(it, t.Position);
						if (i.Z > _ActionObject.Z) {
							_ActionObject = i;
						}
					}
				}
			}
			if (_ActionObject != null) {
				_ActionObject.Target.OnPressDown(_ActionObject);
			}
		} else if (t.Phase == TouchPhase.Moved) {
			if (_ActionObject != null) {
				_ActionObject.DeltaPosition = t.Position - _ActionObject.StartPosition;
				// Positions are screen fractions, so LIMIT 0.05 means a horizontal travel of 5% of
				// screen width, or 50 px on a 1000 px screen. The Action is then cleared, so
				// release fires nothing more.
				if (Mathf.Abs(_ActionObject.DeltaPosition.x) > Action.LIMIT) {
					_ActionObject.Target.OnSwipe(_ActionObject);
					_ActionObject = null;
				}
			}
		} else if (t.Phase == TouchPhase.Ended) {
			if (_ActionObject != null) {
				_ActionObject.DeltaPosition = t.Position - _ActionObject.StartPosition;
				if (Mathf.Abs(_ActionObject.DeltaPosition.x) > Action.LIMIT) {
					_ActionObject.Target.OnSwipe(_ActionObject);
				} else {
					// A release within the limit counts as a press, even after vertical movement.
					_ActionObject.Target.OnPressUp(_ActionObject);
				}
			}
			ClearObjects();
		} else if (t.Phase == TouchPhase.Canceled) {
			ClearObjects();
		}
	}

	private MyTouch AdaptMouseAction()
	{
		MyTouch t = null;
		if (Input.GetMouseButtonDown(0)) {
			t = new MyTouch(Input.mousePosition, TouchPhase.Began);
		}
		if (Input.GetMouseButtonUp(0)) {
			t = new MyTouch(Input.mousePosition, TouchPhase.Ended);
		}
		return t;
	}

	/// <summary>
	/// タスクのレイヤー構造を表現する
	/// </summary>
	private class Layer
	{
		public string Name;

		public List<Behavior> Behaviors = new List<Behavior>();

		public Layer(string name)
		{
			Name = name;
		}
	}

	public class Behavior : MonoBehaviour
	{
		public virtual bool HitTest(Vector3 position)
		{
			print("No implementation.");
			return false;
		}

		public virtual void OnSwipe(Action swipe) {}	

		public virtual void OnPressDown(Action press) {}	

		public virtual void OnPressUp(Action press) {}	
	}

	/// <summary>
	/// あらゆるアクションの基底クラス
	/// </summary>
	public class Action
	{
		public const float LIMIT = 0.05f;

		public Behavior Target;

		/// <summary>
		/// スワイプ開始地点
		/// </summary>
		public Vector2 StartPosition;

		/// <summary>
		/// スワイプを終えた瞬間までのスワイプ量
		/// </summary>
		public Vector2 DeltaPosition;

		public Action(Behavior i, Vector2 v)
		{
			Target = i;
			StartPosition = v;
		}

		/// <summary>
		/// レイヤーのz座標を取得する（重なり解決につかう）
		/// </summary>
		public float Z {
			get {
				// This depth is used only to choose between overlapping hits in HandleOneTouch.
				return Target.transform.position.z;
			}
		}
	}

	/// <summary>
	/// ピクセル測定で座標を管理する
	/// </summary>
	public class MyTouch
	{
		public TouchPhase Phase;

		public Vector2 Position;

		public MyTouch(Touch t)
		{
			Phase = t.phase;
			// Normalizes to a 0 to 1 fraction of screen size, so Action deltas do not depend on
			// resolution.
			Position = new Vector2(t.position.x / Screen.width, t.position.y / Screen.height);
		}

		public MyTouch(Vector3 v, TouchPhase p)
		{
			Position = new Vector2(v.x / Screen.width, v.y / Screen.height);
			Phase = p;
		}

		public Vector2 GetPixelPosition()
		{
			// Flips y to a top-left origin for HitTest: on a 1000x500 screen, Position (0.2, 0.2)
			// gives (200, 400).
			return new Vector2(Position.x * Screen.width,	Screen.height * (1 - Position.y));
		}
	}
}
