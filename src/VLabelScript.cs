/*
 * Lays out a fixed pool of cloned per-character objects in a grid under this transform and fills
 * them with one character each. Create must run first: it sizes the grid from the prefab's UILabel
 * font and instantiates the pool. Set rewrites the pool's labels, and Destroy removes the clones.
 * The parent helpers act on this object's parent, not on itself.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 1文字ごとに描画するラベル。
/// ちょっと無茶している文言をデフォルトで入れています
/// また、マネージャーなどからは削除していいところ
/// </summary>
internal class VLabelScript : MonoBehaviour
{

	/// <summary>
	/// 各文字のプレハブ(UITexture じゃないといけない)
	/// </summary>
	public GameObject CharacterObject;

	/// <summary>
	/// 各文字のコンポーネント配列
	/// </summary>
	private List<GameObject> _Characters = new List<GameObject>();

	/// <summary>
	/// ラベルの横向きいくつ分か
	/// </summary>
	private int _Column;

	public float Width = 640;

	/// <summary>
	/// いい感じのキャラクターの幅
	/// </summary>
	public float CharacterWidth = 32;

	/// <summary>
	/// いい感じのキャラクターの高さ
	/// </summary>
	public float CharacterHeight = 32;

	/// <summary>
	/// ラベルの縦幅指定(この縦幅を超えた時点で打ち止め)
	/// </summary>
	public float HeightLimit = 32;

	public GameObject GetParent()
	{
		return transform.parent.gameObject;
	}

	public Vector3 GetParentLocalPosition()
	{
		return GetParent().transform.localPosition;
	}

	public void SetParentLocalPosition(Vector3 p)
	{
		GetParent().transform.localPosition = p;
	}

	public void SetActive(bool active)
	{
		GetParent().SetActive(active);
	}

	public UISprite GetUiSprite()
	{
		return gameObject.GetComponent<UISprite>();
	}

	private void Start()
	{
	}

	/// <summary>
	/// 文字列数が決まっている場合、最初に指定することでインスタンス生成できる
	/// setTextに任せて大丈夫
	/// </summary>
	public void Create(int length)
	{
		var l = CharacterObject.GetComponent<UILabel>();

		CharacterWidth = l.font.size;
		_Column = (int)(Width / CharacterWidth);
		float x = 0;
		float y = 0;

		for (int i = 0; i < length; i++) {
			var o = Instantiate(CharacterObject) as GameObject;
			_Characters.Add(o);

			o.transform.parent = transform;
			o.transform.localPosition = new Vector3(x, y);
			x += CharacterWidth;

			// With Width 640 and font size 32 there are 20 columns. With the default
			// CharacterHeight and HeightLimit of 32, the first row end makes |y| reach 32, so at
			// most 20 objects are created.
			if (i % _Column == _Column - 1) {
				// 改行
				x = 0;
				y -= CharacterHeight;
				// 破られると逆に動かなくなるかも
				if (System.Math.Abs(y) >= HeightLimit) {
					// 飛ばす;
					break;
				}
			}
		}
	}

	/// <summary>
	/// ラベルを作成する
	/// </summary>
	public void Set(string text)
	{
		// 一旦全部クリアする
		foreach (var it in _Characters) {
			var l = it.GetComponent<UILabel>();
			l.text = string.Empty;
		}
	
		int x = 0;
		int y = 0;

		for (int i = 0, l = text.Length; i < l; i++) {
			// A newline leaves the rest of its row empty. Text beyond the pool, and any text set
			// before Create, stops at this check.
			int index = _Column * y + x;
			if (index >= _Characters.Count) {
				break;// 溢れたら打ち止め
			}

			char c = text[i];
			if (c == '\r') {
				continue;
			}
			if (c == '\n') {
				// 改行
				x = 0;
				y++;
				continue;
			}
		
			var canvas = _Characters[index];
			var label = canvas.GetComponent<UILabel>();
			label.text = c.ToString();
		
			x++;
			if (x >= _Column) {
				// 改行
				x = 0;
				y++;
			}
		}
	}

	public void Destroy()
	{
		foreach (var it in _Characters) {
			Destroy(it);
		}
		// Clears the list so a later Create starts a fresh pool.
		_Characters.Clear();
	}
}
