/*
 * Modal error window that shows a VError.Item's message in Japanese or English, with a Retry
 * button when the item allows retry and a Finish button. Show pushes an "error" gesture context
 * once and resizes the window to half the screen, centred. Hide pops the context. Finish invokes
 * the item's finish callback and then sends an ErrorMessage with IsFinishing set to StoryHandler.
 */
using UnityEngine;
using Calbezo;

public class ErrorDialog : MonoBehaviour
{
	public static ErrorDialog Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(ErrorDialog)) as ErrorDialog; }
		return _Instance;
	}

	private static ErrorDialog _Instance;
	private VGesture _Gesture;
	
	private Rect _WindowRect;
	private bool _IsShown = false;
	private VError.Item _Error;
	private GUIStyle _BoxStyle;
	private GUIStyle _ButtonStyle;

	void Start()
	{
		_Gesture = VGesture.Singleton();

		GuiConfig config =GuiConfig.Singleton();

		_BoxStyle = config.MakeBoxStyle(null);
		_BoxStyle.normal.textColor = new Color(1, 1, 1, 1);
		_BoxStyle.hover.textColor = new Color(1, 1, 1, 1);

		_ButtonStyle = new GUIStyle(config.SkinDefault.button);
		_ButtonStyle.normal.textColor = new Color(1, 1, 1, 1);
		_ButtonStyle.hover.textColor = new Color(1, 1, 1, 1);
	}
	
	public void Show(VError.Item error)
	{
		if (!_IsShown) { _IsShown = true; _Gesture.Push("error"); }
		_WindowRect = new Rect(Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2);
		_Error =error;
	}
	
	public void Hide()
	{
		if (_IsShown)
		{
			_IsShown = false;
			_Gesture.Pop();
		}
	}

	void OnGUI()
	{
		if (_IsShown)
		{
			GuiConfig config = GuiConfig.Singleton();
			config.GuiDrawBackMask();
			// ModalWindow returns a rect that may have moved. It is stored so the position carries
			// over to the next frame.
			_WindowRect = GUI.ModalWindow(0, _WindowRect, DrawComponents, string.Empty, config.SkinDefault.window);
		}
	}

	void DrawComponents(int wid)
	{
		GuiConfig config = GuiConfig.Singleton();
		int bh = config.ButtonHeight;
		int bw = config.ButtonWidth * 2;
		int ix = config.Space;

		string error =_Error.ForJapanese;
		string retry ="リトライ";
		string finish ="終了";
		// English text is used when the environment reports one-byte characters. Otherwise the
		// Japanese text is used.
		if(VEnvironement.Singleton().AreOneByteCharacters)
		{
			error =_Error.ForEnglish;
			retry ="Retry";
			finish ="Finish";
		}

		GUI.Label(new Rect(_WindowRect.width / 8, _WindowRect.height / 4,
					_WindowRect.width * 3 / 4, _WindowRect.height * 1/ 2), error, _BoxStyle);
		// Retry sits at the bottom left, inset by Space. It runs the item's retry callback before
		// hiding.
		if (_Error.IsEnableRetry() && GUI.Button(new Rect(ix, _WindowRect.height - ix - bh, bw, bh), retry, _ButtonStyle))
		{
			_Error.InvokeRetry();
			Hide();
		}

		// The message is built on every GUI pass but sent only when Finish is pressed.
		var mes =new GuiCommunicator.ErrorMessage();
		if (GUI.Button(new Rect(_WindowRect.width - bw - ix, _WindowRect.height - ix - bh, bw, bh), finish, _ButtonStyle))
		{
			_Error.InvokeFinish();
			mes.IsFinishing =true;
			Hide();
			
			//	メッセージを送信して、実装クラスに処理を伝達する
			StoryHandler handler =StoryHandler.Singleton();
			handler.OnReceiveMessage(this, mes);
		}
	}
}
