/*
 * Works out screen-dependent layout for the immediate-mode GUI and fits the game view to the
 * display. Start derives button sizes and spacing from the screen width and stores the
 * background's original scale. FitDisplay must come after Start. It places the background rect for
 * the chosen fit mode, sets both camera viewports to it and measures a landmark object to scale
 * the background. It then derives the text area and font sizes from the background height. The
 * style factories copy SkinDefault's styles and GuiDrawBackMask dims the screen, and other dialogs
 * use both.
 */
using UnityEngine;

public class GuiConfig : MonoBehaviour {
	public const float MENU_HEIGHT=500;
	public const float MENU_WIDTH=148;
	public const float CHARACTER_HEIGHT=450; //縦の立ち絵サイズ(calbezo.json)　MENUを含まない
	public const float CHARACTER_OCCUPY_RATE=0.8f; //立ち絵の半身のみ表示するため、残りの見えない部分を除去する
	private static GuiConfig _Instance;
	public GameObject BackgroundObject;
	private Vector3 BackgroundOriginScale;
	public GUISkin SkinDefault;
	public GameObject LandmarkObject; //N画面にて最も外に存在するオブジェクト(北側、南側のまど)を画面比算出に使う
	public Texture2D MaskImage;
	public Font DefaultFont;
	public Font FontSize20;
	public Font FontSize30;
	public Font FontSize40;
	public Font FontSize50;
	public Camera CameraMain;
	public Camera CameraNgui;
	private GUIStyle _MaskStyle;
	/// <summary>
	/// Searches the scene on the first call and caches the result; it returns null if no instance
	/// exists.
	/// </summary>
	public static GuiConfig Singleton() {
		if(_Instance==null) {
			_Instance=FindObjectOfType(typeof(GuiConfig)) as GuiConfig;
		}
		return _Instance;
	}
	public int BigFontSize { get; private set; }
	public int FontSize { get; private set; }
	public int MiniFontSize { get; private set; }
	public int ButtonHeight { get; private set; }
	public int ButtonWidth { get; private set; }
	public int CloseButtonSize { get; private set; }
	public int Space { get; private set; }
	public int Padding { get; private set; }
	public Rect TextAreaRect { get; set; }
	public Rect TextMaskRect { get; set; }
	public float MenuHeightScale { get; private set; }
	public float MenuWidthRate { get; private set; }
	public float ScaleWidthFit { get; private set; }
	public float ScaleHeightFit { get; private set; }
	public Rect BackgroundRect { get; private set; }
	void Start() {
		// At 1280 pixels wide this gives ButtonWidth 128, ButtonHeight 64, CloseButtonSize 76,
		// Space 25 and Padding 38, truncated toward zero.
		ButtonWidth=(int)(Screen.width*0.1);
		ButtonHeight=(int)(Screen.width*0.05);
		CloseButtonSize=(int)(Screen.width*(0.06));
		Space=(int)(Screen.width*(0.02));
		Padding=(int)(Screen.width*(0.03));
		// For example, 1000 pixels of height gives a scale of 2, and 148*2/1280 gives a width rate
		// of about 0.23 at 1280 wide.
		MenuHeightScale=Screen.height/MENU_HEIGHT;
		MenuWidthRate=(MENU_WIDTH/Screen.width)*MenuHeightScale;
		// FitDisplay multiplies this stored value, so calling it more than once does not compound
		// the scaling.
		BackgroundOriginScale=BackgroundObject.transform.localScale;//ScaleWidthFit ScaleHeightFit くりかえし使う
		_MaskStyle=MakeBoxStyle(MaskImage);
		BackgroundObject.SetActive(false);
	}
	public void FitDisplay(Calbezo.VConfig config) {
		VEnvironement env=VEnvironement.Singleton();
		// The background uses x and z as its on-screen width and depth, so their ratio is its
		// aspect.
		Vector2 originRatio=new Vector2(BackgroundOriginScale.x,BackgroundOriginScale.z);
		if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.HEIGHT) {
			// Height fills the screen. With a 4:3 origin on 1920x1080 the width is 1440 and the
			// left offset is 240, which centers it.
			float width=Screen.height*originRatio.x/originRatio.y;
			BackgroundRect=new Rect((Screen.width-width)/2,0,width,Screen.height);
		}else if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.WIDTH) {
			float height=Screen.width*originRatio.y/originRatio.x;
			BackgroundRect=new Rect(0,(Screen.height-height)/2,Screen.width,height);
		}else if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.WIDTH_HEIGHT) {
			// When none of the three codes matches, BackgroundRect keeps whatever value it had
			// before.
			BackgroundRect=new Rect(0,0,Screen.width,Screen.height);
		}
		// Viewport rects are fractions of the screen from 0 to 1. The viewports are set before the
		// landmark is projected, so the projection uses the new rect.
		Rect normalRealRect=new Rect(BackgroundRect.xMin/Screen.width,BackgroundRect.yMin/Screen.height,BackgroundRect.width/Screen.width,BackgroundRect.height/Screen.height);
		CameraMain.rect=normalRealRect;
		CameraNgui.rect=normalRealRect;
		//ゲーム上にマーカーとなるオブジェクトをおいて、それがスクリーン座標でどこにあるかを調べてスケーリング
		Vector3 landmarkPos=CameraMain.WorldToScreenPoint(LandmarkObject.transform.position);
		// Gives the factor that puts the landmark at the screen edge. With a height of 1080 and
		// the landmark at y 810, this is 540/270 = 2. A landmark at the exact center divides by
		// zero and gives infinity.
		ScaleHeightFit=Screen.height/2/(landmarkPos.y-Screen.height/2);
		ScaleWidthFit=Screen.width/2/(landmarkPos.x-Screen.width/2);
		if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.HEIGHT) {
			// Single-axis fit modes copy the measured axis onto the other, so the background
			// scales uniformly; WIDTH_HEIGHT keeps both measured values.
			ScaleWidthFit=ScaleHeightFit;
		}else if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.WIDTH) {
			ScaleHeightFit=ScaleWidthFit;
		}else if(config.DisplayFit==Calbezo.VConfig.DisplayFitCode.WIDTH_HEIGHT) {
		}
		ScaleBackground(ScaleWidthFit,ScaleHeightFit);
		LandmarkObject.SetActive(false);
		int textAreaWidth=(int)(BackgroundRect.height*1.1f); //テキストエリアを広くして左右の人物が隠れるようにする
		int textAreaHeight=(int)(BackgroundRect.height*0.25f);
		// The area sits at the bottom of the background and is centered on the screen. A
		// background 1080 high gives 1188 by 270.
		TextAreaRect=new Rect((Screen.width-textAreaWidth)/2,BackgroundRect.yMax-textAreaHeight,textAreaWidth,textAreaHeight);
		// Covers the same vertical band as the text area across the full screen width.
		TextMaskRect=new Rect(0,TextAreaRect.y,Screen.width,TextAreaRect.height);
		// For a background 1080 high the sizes are 75, 54 and 43.
		BigFontSize=(int)(BackgroundRect.height*0.07f);
		FontSize=(int)(BackgroundRect.height*0.05f);
		MiniFontSize=(int)(BackgroundRect.height*0.04f);
		SkinDefault.label.fontSize=MiniFontSize;
		SkinDefault.window.fontSize=MiniFontSize;
		SkinDefault.button.fontSize=MiniFontSize;
		SkinDefault.box.fontSize=MiniFontSize;
		if(env.AreOneByteCharacters) {
			// The thresholds are strict, so FontSize 54 picks FontSize50 and exactly 50 picks
			// FontSize40.
			if(FontSize>50) {
				DefaultFont=FontSize50;
			}else if(FontSize>40) {
				DefaultFont=FontSize40;
			}else if(FontSize>30) {
				DefaultFont=FontSize30;
			}else {
				DefaultFont=FontSize20;
			}
		}
		Calbezo.VLog.Singleton().Info="Scale="+ScaleWidthFit+"," +ScaleWidthFit+","+ScaleHeightFit+", FontSize="+FontSize+", MiniFontSize="+MiniFontSize;
	}
	/// <summary>
	/// Only x and z are multiplied; y keeps its original scale.
	/// </summary>
	private void ScaleBackground(float width,float height) {
		Vector3 vec=BackgroundOriginScale;
		vec.x*=width;
		vec.z*=height;
		BackgroundObject.transform.localScale=vec;
	}
	/// <summary>
	/// The new style copies the skin's values at call time, so later font size changes on
	/// SkinDefault do not reach it. Clearing active and hover means those states draw no background
	/// image.
	/// </summary>
	public GUIStyle MakeWindowStyle(Texture2D t) {
		return new GUIStyle(SkinDefault.window) { 
			normal={ background=t },
			active={ background=null },
			hover={ background=null }
		};
	}
	public GUIStyle MakeLabelStyle(Texture2D t) {
		return new GUIStyle(SkinDefault.label) { 
			normal={ background=t },
			active={ background=null },
			hover={ background=null }
		};
	}
	public GUIStyle MakeButtonStyle(Texture2D t) {
		return new GUIStyle(SkinDefault.button) { 
			normal={ background=t },
			active={ background=null },
			hover={ background=null }
		};
	}
	public GUIStyle MakeBoxStyle(Texture2D t) {
		return new GUIStyle(SkinDefault.box) { 
			normal={ background=t },
			active={ background=null },
			hover={ background=null }
		};
	}
	/// <summary>
	/// Must be called from OnGUI. The tint is half-transparent black over the whole screen, and the
	/// original colour is restored afterwards so controls drawn later are not tinted.
	/// </summary>
	public void GuiDrawBackMask() {
		Color orig=GUI.backgroundColor;
		GUI.backgroundColor=new Color(0,0,0,0.5f);
		GUI.Box(new Rect(0,0,Screen.width,Screen.height),string.Empty,_MaskStyle);
		GUI.backgroundColor=orig;
	}
}
