/*
 * Scrolls a tall texture vertically across the background rect over about 120 frames, using a
 * GUITexture. On stacks an image above its partner (GetAnotherTextureName derives one name from
 * the other), then scales the result so half its height fills the rect. Each Update then moves the
 * object between two viewport points. Off hides the object and destroys the merged texture, so
 * every On works on a newly built texture.
 */
using System.IO;
using UnityEngine;
using static Calbezo.VStory.Text;

public class ScrollEffect : MonoBehaviour
{
	private enum StepCode { Off, On }
	private const int STEP_MAX = 120;

	public static ScrollEffect Singleton()
	{
		if (_Instance == null) { _Instance = FindObjectOfType(typeof(ScrollEffect)) as ScrollEffect; }
		return _Instance;
	}

	private static ScrollEffect _Instance;

	private StepCode _Step = StepCode.Off;
	private int _StepCount = 0;
	private Vector3 _Start;
	private Vector3 _End;
	private Texture2D _Texture;

	public bool IsOn() { return _Step == StepCode.On; }

	void Start()
	{
		guiTexture.texture = null;	//	NullPointer回避のおまじない
	}

	public void On(ScrollType s, Texture2D ta, Texture2D tb)
	{
		// Other scroll types are ignored, and the current state is left as it is.
		if (s == ScrollType.B2T || s == ScrollType.T2B)
		{
			Rect r = GuiConfig.Singleton().BackgroundRect;
			Off();
			_Texture = MergeTexture(ta, tb);
			if (_Texture == null) { return; }

			gameObject.SetActive(true);
			guiTexture.texture = _Texture;
			float x = r.width / _Texture.width;
			float y = r.height / (_Texture.height / 2);
			Rect tr = new Rect(-_Texture.width * x / 2, -_Texture.height * y / 2, _Texture.width * x, _Texture.height * y);
			guiTexture.pixelInset = tr;

			//	スクロール開始位置を計算する
			float oy = 0.5f;
			float cy = 0.5f;
			// tbr is the scaled height in rect heights. It is 2 when the merged height is even, so
			// T2B gives oy 1.0 and cy 0.0, and B2T gives the reverse.
			float tbr = _Texture.height * y / r.height;
			if (s == ScrollType.T2B)
			{
				oy = tbr / 2;
				cy = 1.0f - tbr / 2;
			}
			if (s == ScrollType.B2T)
			{
				oy = 1.0f - tbr / 2;
				cy = tbr / 2;
			}

			_Start = new Vector3(0.5f, oy, 0.0f);
			_End = new Vector3(0.5f, cy, 0.0f);
			_Step = StepCode.On;
			_StepCount = 0;
			Move(0.0f);
		}
	}

	/**
	 * 連番になっているTextureを結合してスクロール用テクスチャを作成する。
	 * @param	a	連番上（上側に配置する）
	 * @param	b	連番下（下側に配置する）
	 */
	private Texture2D MergeTexture(Texture2D a, Texture2D b)
	{
		// Widths must match for a merge. An image on its own is copied. Any other combination
		// returns null, and On then leaves the effect off.
		if (a != null && b != null && a.width == b.width)
		{
			Color[] ca = a.GetPixels();
			Color[] cb = b.GetPixels();
			Texture2D dst = new Texture2D(a.width, a.height + b.height);
			// b starts at row 0, which is the bottom in Unity texture coordinates, and a goes
			// above it.
			dst.SetPixels(0, 0, b.width, b.height, cb);
			dst.SetPixels(0, b.height, a.width, a.height, ca);
			dst.Apply();
			return dst;
		}
		else if (a != null && b == null)
		{
			Texture2D dst = new Texture2D(a.width, a.height);
			dst.SetPixels(0, 0, a.width, a.height, a.GetPixels());
			dst.Apply();
			return dst;
		}
		else { return null; }
	}
	
	public string GetAnotherTextureName(string path)
	{
		string name = Path.GetFileNameWithoutExtension(path);//	foo/f1/hoge5a.png →hoge5a
		string ext = Path.GetExtension(path);		//	.png
		string head = name.Substring(0, name.Length - 1);	//	hoge5a → hoge5
		if (name.EndsWith("a")) { return head + "b" + ext; }//	hoge5a → hoge5b
		if (name.EndsWith("b")) { return head + "a" + ext; }//	hoge5b → hoge5a
		return string.Empty;
	}

	public void Off()
	{
		gameObject.SetActive(false);

		_Step = StepCode.Off;
		// Releases the texture that MergeTexture built. On calls Off first, so the previous
		// texture is freed before a new one is made.
		if (_Texture != null) { Destroy(_Texture); }
		_Texture = null;
	}

	private void Move(float rate)
	{
		// Rate 0 gives _End and rate 1 gives _Start, so the motion runs from the cy point to the
		// oy point. For T2B that is y 0.0 to 1.0.
		Vector3 pt = _Start * rate + _End * (1.0f - rate);
		transform.position = pt;
	}

	void Update()
	{
		if (_Step == StepCode.On)
		{
			_StepCount ++;
			Move((float)_StepCount / STEP_MAX);
			// The last Move uses rate 121/120 before Off hides the object.
			if (_StepCount > STEP_MAX) { Off(); }
		}
	}
}
