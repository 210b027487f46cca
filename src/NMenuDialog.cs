/*
 * Slides a panel horizontally between a shown and a hidden X position using a four-state step
 * machine, and turns the menu buttons' presses into messages for the story handler. Show, Hide,
 * ShowSoon and HideSoon only set the next state and its starting step count, and tell the handler
 * whether the menu is opening. Update then moves the panel one step per frame until the count
 * passes STEP_MAX. Start must run first, because it fetches the handler and records the shown X
 * from the panel's position.
 */
using UnityEngine;


/**
 * ナビゲーションメニュー
 */
class NMenuDialog : MonoBehaviour
{
	/* 変数 */
	// シングルトン
	private static NMenuDialog	_Instance = null;

	// ステップを実行した回数
	protected float	_StepCount;
	/// <summary>
	/// Steps run once per frame from the starting count through STEP_MAX, so a full slide starting
	/// from 0 takes 16 frames (counts 0 to 15).
	/// </summary>
	protected const float	STEP_MAX = 15.0f;

	// 0:表示済み
	// 1:非表示
	// 2:表示中
	// 3:非表示中
	protected enum StepCode
	{
		Shown, Hidden, Showing, Hiding,
	};
	/// <summary>
	/// Starts at the enum default Shown, which lets the Hide call in Start pass its guard and slide
	/// the panel out.
	/// </summary>
	protected StepCode	_Step;

	// ストーリーハンドラ
	private StoryHandler	_Story;

	// Nguiパネル
	private GameObject	_NguiPanel;

	// 隠れ状態のX座標
	private float	_HiddenX;

	// 表示用意ができた状態のX座標
	private float	_ShownX = -220.0f;


	/**
	 * シングルトンにして返す
	 */
	public static NMenuDialog Singleton()
	{
		// The scene lookup repeats on each call until an instance is found, and is cached after
		// that; it returns null while none exists.
		if (_Instance == null) {
			_Instance = FindObjectOfType(typeof(NMenuDialog))
						as NMenuDialog;
		}
		return _Instance;
	}


	/**
	 * メニューの床の部分のパネルが可視状態か
	 */
	public bool IsShown()
	{
		// Also true while sliding in or out, so only a finished hide counts as not shown.
		return (_Step != StepCode.Hidden);
	}


	/**
	 * 開始時に呼び出される
	 */
	private void Start()
	{
		// シングルトンにしてアタッチ
		Singleton();

		// ストーリーハンドラを持ってくる
		_Story = StoryHandler.Singleton();

		// パネルのゲームオブジェクトを覚える
		_NguiPanel = this.gameObject;

		// 表示用Ｘ位置の変数を初期化
		_ShownX = _NguiPanel.transform.localPosition.x;

		// メニューの床の部分を非表示にする
		Hide();
	}


	/**
	 * メニューの床の部分を表示ステップに入る
	 */
	public void Show()
	{
		// Ignored unless fully hidden, so a press during a slide does not restart it.
		if (_Step != StepCode.Hidden)	return;

		// 表示開始ステップ
		_Step = StepCode.Showing;
		_StepCount = 0.0f;

		// メニューダイヤログを表示することを伝える
		GuiCommunicator.MenuMessage	msg = new GuiCommunicator.MenuMessage();
		msg.IsShown = true;
		_Story.OnReceiveMessage(this, msg);
	}


	/**
	 * メニューの床の部分を非表示ステップに入る
	 */
	public void Hide()
	{
		// Only a fully shown panel can start a normal hide, while HideSoon also accepts a panel
		// that is still showing.
		if (_Step != StepCode.Shown)	return;

		// 非表示開始ステップ
		_Step = StepCode.Hiding;
		_StepCount = 0.0f;

		// メニューダイヤログを非表示にすることを伝える
		GuiCommunicator.MenuMessage	msg = new GuiCommunicator.MenuMessage();
		msg.IsShown = false;
		_Story.OnReceiveMessage(this, msg);
	}


	/**
	 * メニューの床の部分を表示ステップに入る
	 */
	public void ShowSoon()
	{
		if (_Step != StepCode.Hidden)	return;

		// 表示開始ステップ
		_Step = StepCode.Showing;
		// Starting at 12 leaves steps 12 to 15, a four-frame slide instead of sixteen.
		_StepCount = STEP_MAX - 3.0f;

		// メニューダイヤログを表示することを伝える
		GuiCommunicator.MenuMessage	msg = new GuiCommunicator.MenuMessage();
		msg.IsShown = true;
		_Story.OnReceiveMessage(this, msg);
	}


	/**
	 * メニューの床の部分を非表示ステップに入る
	 */
	public void HideSoon()
	{
		// Unlike Hide, this also cuts off a slide that is still showing.
		if (_Step == StepCode.Hidden || _Step == StepCode.Hiding)
			return;

		// 非表示開始ステップ
		_Step = StepCode.Hiding;
		// Starting at 14 leaves two frames, so the panel leaves almost at once after a button
		// press.
		_StepCount = STEP_MAX - 1.0f;

		// メニューダイヤログを非表示にすることを伝える
		GuiCommunicator.MenuMessage	msg = new GuiCommunicator.MenuMessage();
		msg.IsShown = false;
		_Story.OnReceiveMessage(this, msg);
	}


	/**
	 * ステップ毎に表示のための座標値を指定
	 */
	private void Update()
	{
		if (_Step == StepCode.Showing || _Step == StepCode.Hiding) {

			// ０から１までの割合をサインカーブあるいはコサインカーブで計算
			float		rate = _StepCount / STEP_MAX;
			// For Showing, cos falls from 1 to 0, moving x from _ShownX plus diffX (which is
			// _HiddenX) to _ShownX. For Hiding, sin rises from 0 to 1 and moves x the other way.
			// At rate 0.5 both give about 0.71 of diffX.
			float		diffX = _HiddenX - _ShownX;

			// 位相をそれぞれ０から９０度で
			if (_Step == StepCode.Showing) {
				SetX(diffX * Mathf.Cos(Mathf.PI * rate / 2) + _ShownX);
			}
			if (_Step == StepCode.Hiding) {
				SetX(diffX * Mathf.Sin(Mathf.PI * rate / 2) + _ShownX);
			}

			_StepCount++;

			// 指定ステップに達したら
			if (_StepCount > STEP_MAX) {
				if (_Step == StepCode.Showing)
					_Step = StepCode.Shown;
				if (_Step == StepCode.Hiding)
					_Step = StepCode.Hidden;
			}
		}
	}


	/**
	 * 座標を指定
	 */
	private void SetX(float x)
	{
		// ローカル座標を変更
		Vector3		pos = _NguiPanel.transform.localPosition;
		pos.x = x;
		_NguiPanel.transform.localPosition = pos;
	}


	/**
	 *  このNGUIパネルをプレスしたら表示を切り替える
	 */
	public void OnPress(bool isDown)
	{
		// Show changes the state to Showing, so the second check cannot also fire on the same
		// press.
		if (_Step == StepCode.Hidden && isDown) {
			Show();
		}
		if (_Step == StepCode.Shown && isDown) {
			Hide();
		}
	}


	/**
	 *  このNGUIパネルをドラッグしたら表示を切り替える
	 */
	public void OnDrag(Vector2 delta)
	{
		// Leftward drags beyond 30 units open the panel and rightward ones close it; each call is
		// still filtered by the guard in Show or Hide.
		if (delta.x < -30) {
			Show();
		}
		if (delta.x > 30) {
			Hide();
		}
	}


	/**
	 * オプションダイヤログを表示
	 */
    public void OnPressOption()
    {
		// Automatic play is switched to manual before the dialog opens, and the menu then leaves
		// in two frames.
		ChangeAuto2Manual();
    	NOptionDialog.Singleton().Show(_Story.Option);
		HideSoon();
    }


	/**
	 * ストーリーハンドラにメッセージで通知
	 */
    public void OnPressSkip()
	{
		// The current option is cloned and only its speed is changed before it is sent back to the
		// handler.
		GuiCommunicator.OptionMessage	msg = _Story.Option.Clone();

		msg.CurrentSpeed = GuiCommunicator.Speed.Skip;
		_Story.OnReceiveMessage(this, msg);
		HideSoon();
    }


	/**
	 * ストーリーハンドラにメッセージで通知
	 */
    public void OnPressAuto()
	{
		GuiCommunicator.OptionMessage	msg = _Story.Option.Clone();

		msg.ChangeManual2Auto();
		_Story.OnReceiveMessage(this, msg);
		HideSoon();
    }


	/**
	 * 履歴ダイヤログを表示
	 */
    public void OnPressHistory()
    {
		ChangeAuto2Manual();
        NHistoryDialog.Singleton().Show(_Story.PlayerHistory);
		HideSoon();
    }


	/**
	 * 終了ダイヤログを表示
	 */
    public void OnPressFinish()
    {
		ChangeAuto2Manual();
        NFinishDialog.Singleton().Show();
		HideSoon();
    }


	/**
	 * ストーリーハンドラにメッセージで通知
	 */
	private void ChangeAuto2Manual()
	{
		// Shared by the option, history and finish buttons.
		GuiCommunicator.OptionMessage	msg = _Story.Option.Clone();

		msg.ChangeAuto2Manual();
		_Story.OnReceiveMessage(this, msg);
	}
}
