/*
 * Draws text in immediate-mode GUI one character per cell, or as a single label when the shared
 * one-byte flag is set. CheckOneByteCharacters sets that flag from a string's ASCII share, and
 * AddNewLine wraps words by an estimated line width, then drops non-ASCII characters.
 */
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// 1文字ごとに描画するラベル
/// </summary>
internal class VGuiLabel
{
	/// <summary>
	/// Shared by every call: Show reads it, CheckOneByteCharacters overwrites it, and
	/// VEnvironement.Assign may set it.
	/// </summary>
	public static bool AreOneByteCharacters = false;

	// 1文字ごとに描画する
	public static void Show(Rect startRect, string str, GUIStyle style)
	{
		if (string.IsNullOrEmpty(str)) 	{	return;	}
	
		// A width under one glyph would make column 0 and the division below would throw.
		if (startRect.width == 0 || startRect.width < style.fontSize) {	return;	}
	
		const float LHRatio = 1.2f;
		
		// LabelのStyleとかから、動的に変更してもいいけど、
		// やはり文字スペースがない気がする
		float lineHeight = style.fontSize * LHRatio;
		float width = style.fontSize;
		float x = startRect.x;
		float y = startRect.y ;
		int column = (int)(startRect.width/ width);
		// The line count ignores explicit newlines: width 100 and fontSize 20 give column 5, so 12
		// characters give 12/5+1 = 3 lines.
		int line = str.Length /column + 1;
		
		int cursorX = 0;
		float px = 0;
		
		if (AreOneByteCharacters)
		{
			GUI.Label(startRect, str, style);
			return;
		}
		
		if (style.alignment == TextAnchor.UpperLeft) {
		} else if (style.alignment == TextAnchor.MiddleLeft) {
			// With fontSize 20, lineHeight is 24, so 3 lines shift the block down by (height -
			// 72)/2 to center it vertically.
			y += (startRect.height - lineHeight*line) / 2;
		} else if (style.alignment == TextAnchor.LowerLeft) {
			y += (startRect.height - lineHeight*line) ;
		}
		
		// レイアウトの問題なので、左寄せ上寄せのみ
		var alreadyStyle = new GUIStyle(style);
		alreadyStyle.alignment = TextAnchor.UpperLeft;
		
		for (int i = 0, l = str.Length; i < l; i++) {
			char c = str[i];
			if (c == '\r') {
				continue;
			}
			if (c == '\n') {
				px = 0;
				cursorX++;
				continue;
			}
			
			var rect = new Rect();
			rect.x = x + px;
			rect.y = y + lineHeight * cursorX;
			// 少し無駄に描いておくことで、折り返しが出た時に一文字残る現象をなくす
			rect.width = width*2;
			rect.height = lineHeight*2;
			
			GUI.Label(rect, c.ToString(), alreadyStyle);
			
			px += width;	
			// Wraps when the next glyph would pass the right edge, so a line holds column glyphs.
			if (px + width > startRect.width) {
				px = 0;
				cursorX++;
			}
		}
	}
	
	public static bool CheckOneByteCharacters(string input)
	{
		// null check
		if ((input == null) || (input.Length <= 2))
		{
			return AreOneByteCharacters;
		}
		
		// Counts characters in U+0001 to U+007F, and the test needs strictly more than 90%: 19 of
		// 20 passes (18 < 19), but 9 of 10 fails (9 < 9 is false).
		int oneByteCount = (new Regex("[\u0001-\u007F]")).Matches(input).Count;
		if (input.Length * 0.9f < oneByteCount) // 半角文字率が 90% 以上
		{
			// 半角であると判定
			AreOneByteCharacters = true;
		}
		else
		{
			// 全角であると判定
			AreOneByteCharacters = false;
		}
		
		return AreOneByteCharacters;
	}
	
	
	public static string AddNewLine(Rect startRect, string input, GUIStyle style)
	{
		// Rough capacity in characters: width 200 and fontSize 20 give 22.5, and a word joins the
		// line while length plus word plus one space stays below that.
		float charactersOnRect = startRect.width / style.fontSize * 2.25f;
		string result = string.Empty;
		string[] words = input.Split(new char[] { ' ' });
                
		float length = -1;
		foreach (string word in words)
		{
			bool lineStart = result.Length == 0 || result.EndsWith("\n");
			if ( lineStart || charactersOnRect > length + word.Length + 1 )
			{
				if (lineStart)
				{
					result += word;
					length = word.Length;
				}
				else 
				{
					result = result + " " + word;
					length = length + word.Length + 1;
				}
			}
			else 
			{
				result = result + System.Environment.NewLine + word;
				length = word.Length;
			}
		}
		
		// そのままでは読めないと思われる文字を削除する
        var rg = new Regex("[^\x00-\x7F]");
		// Runs after wrapping, so the removed characters were still counted toward line lengths.
		result = rg.Replace(result, string.Empty );
		
		return result;
	}
}
