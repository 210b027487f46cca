/*
 * Shows the player's past texts one at a time in a modal window that opens on the newest entry.
 * Show registers the dialog with the gesture system and rebuilds its styles, and the window takes
 * three quarters of the screen, centered. Side buttons, transparent side strips and horizontal
 * swipes move an index through the list, clamped to its ends. The close button raises
 * OnReceiveMessage with a HistoryMessage, then hides the dialog and plays the back sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Calbezo;

public class HistoryDialog : VGesture.Behavior {
	private static HistoryDialog _Instance;
	private VGesture _Gesture;
	private bool _IsShown;
	private Rect _WindowRect;
	private List<string> _Texts;
	private int _TextsIndex;
	public event GuiCommunicator.ReceiveMessageHandler OnReceiveMessage;
	private SoundEffectPlayer _Se;
	public static HistoryDialog Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(HistoryDialog)) as HistoryDialog;
		}
		return _Instance;
	}
	public Texture2D DialogImage;
	public Texture2D BarImage;
	public Texture2D CloseImage;
	public Texture2D PreviousImage;
	public Texture2D NextImage;
	private GUIStyle _DialogStyle;
	private GUIStyle _BarStyle;
	private GUIStyle _CloseStyle;
	private GUIStyle _PreviousStyle;
	private GUIStyle _NextStyle;
	private GUIStyle _BoxStyle;
	void Start() {
		_Gesture=VGesture.Singleton();
		_Se=SoundEffectPlayer.Singleton();
		// Integer arithmetic: on 1280x720 the window is at 160,90 and is 960 by 540.
		_WindowRect=new Rect(Screen.width/8,Screen.height/8,Screen.width*3/4,Screen.height*3/4);
	}
	public void Show(List<string> texts) {
		// A repeated Show while already open skips the gesture push and only swaps in the new list
		// and index.
		if(!_IsShown) {
			_IsShown=true;
			_Gesture.Push("history");
			_Gesture.Register(this);
		}
		// The list is kept by reference, so later changes to it by the caller show up here.
		_Texts=texts;
		// An empty list gives -1. No text is drawn and neither paging direction is enabled, since
		// -1 <= -2 is false.
		_TextsIndex=texts.Count-1;
		GuiConfig conf=GuiConfig.Singleton();
		_DialogStyle=conf.MakeWindowStyle(DialogImage);
		_BarStyle=conf.MakeLabelStyle(BarImage);
		_CloseStyle=conf.MakeButtonStyle(CloseImage);
		_PreviousStyle=conf.MakeButtonStyle(PreviousImage);
		_NextStyle=conf.MakeButtonStyle(NextImage);
		_BoxStyle=conf.MakeBoxStyle(null);
	}
	public void Hide() {
		if(_IsShown) {
			_IsShown=false;
			_Gesture.Pop();
		}
	}
	void OnGUI() {
		if(_IsShown) {
			GuiConfig.Singleton().GuiDrawBackMask();
			// The returned rect is stored so the window keeps any position GUI reports back.
			_WindowRect=GUI.ModalWindow(0,_WindowRect,DrawComponents,string.Empty,_DialogStyle);
		}
	}
	void DrawComponents(int wid) {
		GuiConfig conf=GuiConfig.Singleton();
		int buttonHeight=conf.ButtonHeight;
		int closeButtonSize=conf.CloseButtonSize;
		int space=conf.Space;
		int padding=conf.Padding;
		// All rects inside are relative to the window, not the screen.
		GUI.Label(new Rect(0,padding,_WindowRect.width,buttonHeight),string.Empty,_BarStyle);
		if(GUI.Button(new Rect(_WindowRect.width-closeButtonSize,0,closeButtonSize,closeButtonSize),string.Empty,_CloseStyle)) {
			OnReceiveMessage(this,new GuiCommunicator.HistoryMessage());
			Hide();
			_Se.PlayOnBack();
		}
		// Moves the text below the bar by one button height plus the spacing.
		padding+=buttonHeight+space;
		if(_TextsIndex>=0&&_TextsIndex<_Texts.Count) {
			string showText=_Texts[_TextsIndex];
			if(!string.IsNullOrEmpty(showText)) {
				//改行後の空白を除去して長さを合わせる
				string[] array=showText.Split(new char[] { '\n' },StringSplitOptions.RemoveEmptyEntries);
				showText=string.Join("\n",array);
			}
			// The text spans the middle three quarters, between the one-eighth side strips used
			// for paging.
			VGuiLabel.Show(new Rect(_WindowRect.width/8.0f,padding,_WindowRect.width*3.0f/4.0f,_WindowRect.height*3.0f/4.0f),showText,_BoxStyle);
		}
		if(EnablePrevious()) {
			// An invisible strip over the left eighth makes the whole edge a previous button, in
			// addition to the arrow below.
			if(GUI.Button(new Rect(0,0,_WindowRect.width/8.0f,_WindowRect.height),string.Empty,_BoxStyle)) {
				PrevisouText();
			}
			if(GUI.Button(new Rect(space,_WindowRect.height/2.0f,buttonHeight,buttonHeight),string.Empty,_PreviousStyle)) {
				PrevisouText();
			}
		}
		if(EnableNext()) {
			if(GUI.Button(new Rect(_WindowRect.width-buttonHeight-space,_WindowRect.height/2.0f,buttonHeight,buttonHeight),string.Empty,_NextStyle)) {
				NextText();
			}
			if(GUI.Button(new Rect(_WindowRect.width*7.0f/8.0f,0,_WindowRect.width/8.0f,_WindowRect.height),string.Empty,_BoxStyle)) {
				NextText();
			}
		}
	}
	bool EnablePrevious() {
		return _TextsIndex>0;
	}
	bool EnableNext() {
		// True only when a later entry exists, that is when the index is at most Count-2.
		return _TextsIndex<=_Texts.Count-2;
	}
	void PrevisouText() {
		_TextsIndex--;
		// Keeps the index at 0 or above; NextText likewise keeps it at Count-1 or below.
		if(_TextsIndex<0) _TextsIndex=0;
	}
	void NextText() {
		_TextsIndex++;
		if(_TextsIndex>=_Texts.Count) _TextsIndex=_Texts.Count-1;
	}
	public override bool HitTest(Vector3 position) {
		// Limits gesture handling to presses inside the window.
		return _WindowRect.Contains(position);
	}
	public override void OnSwipe(VGesture.Action swipe) {
		// A swipe to the right goes to the older entry and a swipe to the left to the newer one.
		if(swipe.DeltaPosition.x>0) {
			PrevisouText();
		}
		if(swipe.DeltaPosition.x<0) {
			NextText();
		}
	}
}
