/*
 * Creates the scene objects in a fixed order through small helpers that name, parent and position
 * each GameObject, and wires the components' public fields to one another by hand. Ngui and Sprite
 * also record their objects in NguiObjects, which Build empties first. Objects a component refers
 * to are made before they are assigned to it, and the panels are hidden after their children
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the scene in code, as the engine would load it: the objects and components that
/// StoryHandler and the N dialogs reach, with the fields the inspector would set. Missing art is a
/// blank texture. StoryHandler comes last, so every other Start runs before its own.
/// </summary>
public static class Scene
{
	/// <summary>The NGUI objects that the dialogs show and hide, for the host's screen print.</summary>
	public static readonly List<GameObject> NguiObjects = new List<GameObject>();

	/// <summary>
	/// Positions are local, so under a parent x and y are offsets from it; z is always 0.
	/// </summary>
	static GameObject Make(string name, float x = 0, float y = 0, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y);
		return go;
	}

	/// <summary>
	/// Every object made here is listed for the screen print, whether or not it later gets a
	/// component.
	/// </summary>
	static GameObject Ngui(string name, GameObject parent, float x = 0, float y = 0)
	{
		GameObject go = Make(name, x, y, parent);
		NguiObjects.Add(go);
		return go;
	}

	/// <summary>
	/// Returns the sprite, not its object; the selector loop uses .gameObject when it needs the
	/// object.
	/// </summary>
	static UISprite Sprite(string name, GameObject parent, float x = 0, float y = 0)
	{
		return Ngui(name, parent, x, y).AddComponent<UISprite>();
	}

	/// <summary>
	/// The name is what PrintScreen shows for the texture, for example Background=loading(4x4).
	/// </summary>
	static Texture2D Blank(string name)
	{
		return new Texture2D(4, 4) { name = name };
	}

	/// <summary>
	/// These have a GUITexture and no renderer, so ShownTexture reads their texture from the
	/// GUITexture.
	/// </summary>
	static GameObject Picture(string name)
	{
		GameObject go = Make(name);
		go.AddComponent<GUITexture>();
		return go;
	}

	public static void Build()
	{
		// Emptied so that a second Build does not keep listing the previous scene's objects.
		NguiObjects.Clear();

		// the 3D background (a 3:2 plane) and the two cameras; the landmark marks its top right corner
		GameObject background = Make("Background");
		// Only x is scaled, so the plane is 1.5 units wide and 1 high.
		background.transform.localScale = new Vector3(1.5f, 1, 1);
		// The renderer's material holds the shown texture, so ShownTexture reads Background
		// through it; it starts as the blank "loading" texture.
		background.AddComponent<Renderer>().material = new Material { mainTexture = Blank("loading") };
		GameObject landmark = Make("Landmark", 1.5f, 1);
		GameObject main = Make("CameraMain", 0, 0);
		main.AddComponent<Camera>();
		// NGUI lays its widgets out in pixels from the centre of the screen
		GameObject ngui = Make("CameraNgui", 0, 0);
		// An orthographic size is half the view's height, so one unit on this camera is one pixel;
		// a 720-pixel-high screen gives 360.
		ngui.AddComponent<Camera>().orthographicSize = Screen.height / 2f;

		// GuiConfig takes the background, landmark and both cameras made above, so those must
		// exist before this block.
		GuiConfig config = Make("GuiConfig").AddComponent<GuiConfig>();
		config.BackgroundObject = background;
		config.LandmarkObject = landmark;
		config.CameraMain = main.GetComponent<Camera>();
		config.CameraNgui = ngui.GetComponent<Camera>();
		config.SkinDefault = new GUISkin();
		config.MaskImage = Blank("mask");
		config.DefaultFont = new Font { name = "default" };
		config.FontSize20 = new Font { name = "font20" };
		config.FontSize30 = new Font { name = "font30" };
		config.FontSize40 = new Font { name = "font40" };
		config.FontSize50 = new Font { name = "font50" };

		// the sample stories are English
		Make("VEnvironement").AddComponent<VEnvironement>().AreOneByteCharacters = true;
		Make("VGesture").AddComponent<VGesture>();
		// Each player gets an AudioSource on the same object as its own component.
		GameObject audio = Make("AudioPlayer4c");
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioPlayer4c>();
		GameObject se = Make("SoundEffectPlayer");
		se.AddComponent<AudioSource>();
		se.AddComponent<SoundEffectPlayer>();
		Make("ErrorDialog").AddComponent<ErrorDialog>();

		// effects
		BlindShatterEffect blind = Make("BlindShatterEffect").AddComponent<BlindShatterEffect>();
		// The blind halves are empty objects set on the effect straight after it is made.
		blind.BlindL = Make("BlindL");
		blind.BlindR = Make("BlindR");
		Make("FlashEffect", 0, 1.5f).AddComponent<FlashEffect>();
		GameObject left = Picture("CharacterLeft");
		GameObject center = Picture("CharacterCenter");
		GameObject right = Picture("CharacterRight");
		// Picture places at the origin, so the positions are set afterwards: a quarter, half and
		// three quarters across the 0-to-1 screen space of GUITexture, at half height.
		left.transform.localPosition = new Vector3(0.25f, 0.5f);
		center.transform.localPosition = new Vector3(0.5f, 0.5f);
		right.transform.localPosition = new Vector3(0.75f, 0.5f);
		// The effect gets the same three objects that StoryHandler gets at the end, so both act on
		// the same pictures.
		CharacterVibratingEffect vibrating = Make("CharacterVibratingEffect").AddComponent<CharacterVibratingEffect>();
		vibrating.CharacterLeft = left;
		vibrating.CharacterCenter = center;
		vibrating.CharacterRight = right;
		Make("TextVibratingEffect").AddComponent<TextVibratingEffect>();
		// Like the characters, this has a GUITexture and no renderer, and it sits at the screen
		// centre.
		GameObject scroll = Make("ScrollEffect", 0.5f, 0.5f);
		scroll.AddComponent<GUITexture>();
		scroll.AddComponent<ScrollEffect>();

		// NGUI dialogs, each with the NGUI object it shows and hides
		Make("NGameDialog").AddComponent<NGameDialog>();

		// The dialog's own object is not listed in NguiObjects; only its background sprite is.
		GameObject textObj = Make("NTextDialog");
		NTextDialog text = textObj.AddComponent<NTextDialog>();
		text.TextBackground = Sprite("TextBackground", textObj);
		text.FontStyle = new GUIStyle();

		// The menu object is itself listed as an NGUI object, 220 pixels left of centre, and
		// carries its own dialog component.
		Ngui("NMenuDialog", null, -220, 0).AddComponent<NMenuDialog>();

		GameObject loadingObj = Make("NLoadingDialog");
		NLoadingDialog loading = loadingObj.AddComponent<NLoadingDialog>();
		// Each panel is parented to its dialog's object and its sprites to the panel, so hiding a
		// panel also takes its children out of the print.
		loading.NguiObject = Ngui("LoadingPanel", loadingObj);
		loading.Image = Sprite("LoadingImage", loading.NguiObject);

		GameObject skipObj = Make("NSkipDialog");
		NSkipDialog skip = skipObj.AddComponent<NSkipDialog>();
		skip.NguiObject = Ngui("SkipPanel", skipObj);
		skip.NguiBackground = Sprite("SkipBackground", skip.NguiObject);

		GameObject autoObj = Make("NAutoPlayDialog");
		NAutoPlayDialog auto = autoObj.AddComponent<NAutoPlayDialog>();
		auto.NguiObject = Ngui("AutoPanel", autoObj);
		auto.Speed1 = Sprite("AutoSpeedLow", auto.NguiObject);
		auto.Speed2 = Sprite("AutoSpeedNormal", auto.NguiObject);
		auto.Speed3 = Sprite("AutoSpeedHigh", auto.NguiObject);

		GameObject optionObj = Make("NOptionDialog");
		NOptionDialog option = optionObj.AddComponent<NOptionDialog>();
		option.NguiObject = Ngui("OptionPanel", optionObj);
		option.VibrationOnComponent = Ngui("VibrationOn", option.NguiObject).AddComponent<UIButton>();
		option.VibrationOffComponent = Ngui("VibrationOff", option.NguiObject).AddComponent<UIButton>();
		option.SliderComponent = Ngui("OptionSlider", option.NguiObject).AddComponent<UISlider>();
		option.PreviewComponent = Sprite("OptionPreview", option.NguiObject);

		GameObject historyObj = Make("NHistoryDialog");
		NHistoryDialog history = historyObj.AddComponent<NHistoryDialog>();
		history.NguiObject = Ngui("HistoryPanel", historyObj);
		history.LabelComponent = Ngui("HistoryLabel", history.NguiObject, -300, 100).AddComponent<UILabel>();
		history.NguiPrevious = Ngui("HistoryPrevious", history.NguiObject, -320, -100);
		history.NguiNext = Ngui("HistoryNext", history.NguiObject, 320, -100);
		history.FontStyle = new GUIStyle();

		GameObject finishObj = Make("NFinishDialog");
		finishObj.AddComponent<NFinishDialog>().NguiObject = Ngui("FinishPanel", finishObj);

		GameObject selectorObj = Make("NSelectorDialog");
		NSelectorDialog selector = selectorObj.AddComponent<NSelectorDialog>();
		selector.NguiObject = Ngui("SelectorPanel", selectorObj);
		selector.FontStyle = new GUIStyle();
		// Fills the length ButtonObjects already has; a row sits 150 right of the panel and its
		// button 300 left of the row, so each button ends at x -150 from the panel.
		for (int i = 0; i < selector.ButtonObjects.Length; i++)
		{
			GameObject row = Ngui("SelectorRow" + i, selector.NguiObject, 150, 0);
			selector.ButtonObjects[i] = Sprite("SelectorButton" + i, row, -300, 0).gameObject;
		}

		// the indicators and the finish panel start hidden, as the scene is saved
		skip.NguiObject.SetActive(false);
		// Inactive panels and their children drop out of the NGUI list in PrintScreen, which keeps
		// only objects active in the hierarchy.
		auto.NguiObject.SetActive(false);
		finishObj.GetComponent<NFinishDialog>().NguiObject.SetActive(false);

		// last, the handler and its display objects
		StoryHandler handler = Make("StoryHandler").AddComponent<StoryHandler>();
		// The handler reuses the background and character objects built above; only the
		// accessories and the notice are made here.
		handler.BackgroundObj = background;
		handler.CharacterLeftObj = left;
		handler.CharacterCenterObj = center;
		handler.CharacterRightObj = right;
		handler.AccessoryFrontObj = Picture("AccessoryFront");
		handler.AccessoryBackObj = Picture("AccessoryBack");
		// The notice carries a GUIText and is not among the textures PrintScreen reports.
		handler.NoticeObj = Make("Notice");
		handler.NoticeObj.AddComponent<GUIText>();
	}
}
