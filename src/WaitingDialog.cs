/*
 * Draws a spinner at 90% of screen width and height while shown; it is visible from the start
 * until Hide is called.
 */
using UnityEngine;

/// <summary>
/// ローディングを管理するクラス(ローディング画像にはこの
/// WaitingDialogをくっつけておいてください)
/// </summary>
public class WaitingDialog : MonoBehaviour
{
	private const int ANGLE_LIMIT = 360;

	private static WaitingDialog _Instance;

	public Texture Image;

	private int _Angle = 0;

	private bool _IsShown = true;

	public static WaitingDialog Singleton()
	{
		if (_Instance == null) {
			_Instance = FindObjectOfType(typeof(WaitingDialog)) as WaitingDialog;
		}
		return _Instance;
	}

	private void Start()
	{
	}

	/// <summary>
	/// ダイアログを表示する
	/// </summary>
	public void Show()
	{
		_IsShown = true;
	}

	/// <summary>
	/// ダイアログを表示しない
	/// </summary>
	public void Hide()
	{
		_IsShown = false;
	}

	/// <summary>
	/// 回る
	/// </summary>
	private void OnGUI()
	{
		if (_IsShown) {
			int buttonWidth = GuiConfig.Singleton().ButtonWidth;
			Matrix4x4 matrixBackup = GUI.matrix;
			var pivot = new Vector2(Screen.width * 9 / 10, Screen.height * 9 / 10);
			// Integer division snaps the angle to steps of 45: Update adds 9 per frame, so 63
			// draws as 45 and the image jumps every five frames.
			GUIUtility.RotateAroundPivot(_Angle / 45 * 45, pivot);
			GUI.DrawTexture(new Rect(Screen.width * 9 / 10 - buttonWidth / 2, Screen.height * 9 / 10 - buttonWidth / 2, buttonWidth, buttonWidth), Image, ScaleMode.ScaleToFit, true);
			// Restores the matrix so later GUI drawing is not rotated.
			GUI.matrix = matrixBackup;

		}
	}

	private void Update()
	{
		_Angle += 9;
		_Angle = _Angle % ANGLE_LIMIT;
	}
}
