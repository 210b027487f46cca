/*
 * Edits the backboard transparency and vibration settings in a dialog and hands them back to the
 * story handler. Show takes an option, seeds the slider and preview from its color alpha, and
 * activates the dialog; the vibration buttons are set one frame later. The button and slider
 * handlers change only the dialog's clone. OnPressClose then sends that clone to the handler,
 * saves it, plays the back sound and hides the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * オプションダイヤログ
 */
class NOptionDialog : MonoBehaviour
{
	/* 変数 */

	// シングルトン
	private static NOptionDialog	_Instance = null;

	// オプション
	private GuiCommunicator.OptionMessage	_Option;

	// スイッチバーの設定
	private float	_Transparency;

	// インスペクタで指定(オプションダイヤログのゲームオブジェクト)
	public GameObject	NguiObject;

	// インスペクタで指定振動オンの指定
	public UIButton	VibrationOnComponent;

	// インスペクタで指定(振動オフの指定)
	public UIButton	VibrationOffComponent;

	// インスペクタで指定スライダーコントロール
	public UISlider		SliderComponent;

	// インスペクタで指定プレビュー
	public UISprite		PreviewComponent;


	/**
	 * シングルトンにして返す
	 */
	public static NOptionDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType(typeof(NOptionDialog))
						as NOptionDialog;
		}
		return _Instance;
	}


	/**
	 * オプションダイヤログが可視状態か
	 */
	public bool IsShown()
	{
		return NguiObject.activeSelf;
	}


	/**
	 * 開始時に呼び出される
	 */
	private void Start()
	{
		// シングルトンにしてアタッチ
		Singleton();

		// オプションダイヤログを非表示にする
		Hide();
	}


	/**
	 * オプションダイヤログを表示
	 */
	public void Show(GuiCommunicator.OptionMessage option)
	{
		// オプションを覚える
		_Option = option.Clone();

		// 半透明に設定
		_Transparency = _Option.BackBoardColor.a;
		// The slider and the preview both start from the option's alpha, so the dialog opens at
		// the current transparency.
		SliderComponent.value = _Transparency;

		SetTransparency(_Transparency);

		// 表示する
		NguiObject.SetActive(true);

		// コルーチンで画像リソースが読み込み終わったら進めるようにする
		StartCoroutine("OnShown");
	}


	/**
	 * 画像リソースが読み込み終わって表示された後呼出し
	 */
	private IEnumerator OnShown()
	{
		// Waits one frame after activation before setting the buttons.
		yield return 0;

		// 振動ボタンの設定値を指定
		EnableVibration(_Option.EnableVibrate);

		yield return 0;
	}


	/**
	 * オプションダイヤログを非表示
	 */
	public void Hide()
	{
		// 非表示にする
		NguiObject.SetActive(false);
	}


	/**
	 * 閉じるボタンを押した
	 */
	public void OnPressClose()
	{
		// スイッチバーの設定
		_Option.BackBoardColor = new Color(0,0,0, _Transparency);

		// ストーリーハンドラにオプションを渡してゲームのバックボードの半透明設定
		StoryHandler	story = StoryHandler.Singleton();
		// The handler receives the option with its color rebuilt as black at the slider's alpha,
		// and saving follows the send.
		story.OnReceiveMessage(this, _Option);

		// セーブデータに記録
		_Option.Save();

		SoundEffectPlayer	soundPlayer = SoundEffectPlayer.Singleton();
		soundPlayer.PlayOnBack();


		// ダイヤログを閉じる
		Hide();
	}


	/**
	 * 振動オンを選択
	 */
	public void OnPressVibrationOn()
	{
		// 設定を記録
		_Option.EnableVibrate = true;

		// 振動ボタンの設定値を指定
		EnableVibration(_Option.EnableVibrate);
	}


	/**
	 * 振動オフを選択
	 */
	public void OnPressVibrationOff()
	{
		// 設定を記録
		_Option.EnableVibrate = false;

		// 振動ボタンの設定値を指定
		EnableVibration(_Option.EnableVibrate);
	}


	/**
	 * スイッチバーが変更された
	 */
	public void OnSliderChange()
	{
		// Only the preview changes while dragging; the option takes the value on close.
		_Transparency = SliderComponent.value;
		SetTransparency(_Transparency);
	}


	/**
	 * 背景の透明度を決める値をセットしプレビューを変更
	 */
	private void SetTransparency(float value)
	{
		PreviewComponent.color = new Color(0, 0, 0, value);
	}


	/**
	 * 振動ボタンの設定値を指定
	 */
	private void EnableVibration(bool value)
	{
		// The button for the active choice is disabled and the other is enabled, so only the
		// opposite setting can be picked.
		VibrationOnComponent.isEnabled = !value;
		VibrationOffComponent.isEnabled = value;
	}
}
