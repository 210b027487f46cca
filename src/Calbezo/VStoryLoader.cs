/*
 * Parses the bytes as UTF-8 into MiniJson's dictionaries and lists, checks the version chosen with
 * SetVersion30, then builds the story top down: resources, then sheets, and in each sheet its
 * texts and an optional selector. Small Get helpers read every field, so a missing or mistyped
 * field gives null, 0 or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calbezo
{
	/// <summary>
	/// Reads a scenario file, UTF-8 JSON of layout "3.0", into a VStory.
	/// </summary>
	public class VStoryLoader
	{
		/// <summary>
		/// Compared as a string, so a version written as the number 3.0 does not match, because
		/// GetString gives null for it.
		/// </summary>
		private const string VERSION_30 = "3.0";
		
		/// <summary>
		/// Null until SetVersion30 runs, and Load returns null while it is.
		/// </summary>
		private string _Version;
		private Dictionary<string, object> _Json;
		
		public VStoryLoader()
		{}
		
		public void SetVersion30()
		{
			_Version = VERSION_30;
		}
		
		/// <summary>
		/// Returns null when the bytes are not JSON or the file's "version" is not the selected
		/// one. The parsed document is held until Clear.
		/// </summary>
		public VStory Load(byte[] bytes)
		{
			// A failed parse, or a root that is not an object, leaves _Json null; the bytes
			// themselves must not be null.
			_Json = MiniJson.Deserialize(Encoding.UTF8.GetString(bytes)) as Dictionary<string, object>;
			if(_Json == null || _Version == null || GetString(_Json, "version") != _Version) {
				return null;
			}
			
			VStory story = new VStory();
			story.GameName = GetString(_Json, "game_name");
			story.GameId = GetInt(_Json, "game_id");
			story.AppName = GetInt(_Json, "app_name");
			story.PlayMax = GetInt(_Json, "play_max");
			story.TextImage = GetString(_Json, "text_image");
			
			foreach(object o in GetList(_Json, "view_names")) {
				// A name that is not a string is added as null, so the list keeps its positions.
				story.ViewNames.Add(o as string);
			}
			foreach(object o in GetList(_Json, "resources")) {
				VStory.Resource r = ToResource(o as Dictionary<string, object>);
				// Keyed by name, so a later resource with the same name replaces an earlier one.
				story.Resources[r.Name] = r;
			}
			foreach(object o in GetList(_Json, "sheets")) {
				VStory.Sheet sheet = ToSheet(o as Dictionary<string, object>);
				// Keyed by number: a repeated number keeps the last sheet, and a sheet without
				// "no" is stored under 0.
				story.Sheets[sheet.No] = sheet;
			}
			return story;
		}
		
		public void Clear()
		{
			_Json = null;
		}
		
		private VStory.Resource ToResource(Dictionary<string, object> d)
		{
			VStory.Resource r = new VStory.Resource();
			r.Name = GetString(d, "name");
			// "BG01.PNG" gives "png".
			r.Ext = Path.GetExtension(r.Name).TrimStart('.').ToLowerInvariant();
			// The data field holds base64 text, decoded here to the resource's raw bytes.
			r.Data = Convert.FromBase64String(GetString(d, "data"));
			return r;
		}
		
		private VStory.Sheet ToSheet(Dictionary<string, object> d)
		{
			VStory.Sheet sheet = new VStory.Sheet();
			sheet.No = GetInt(d, "no");
			sheet.NextNo = GetInt(d, "next_no");
			foreach(object o in GetList(d, "texts")) {
				VStory.Text text = ToText(o as Dictionary<string, object>);
				// Texts are keyed by their own number; the player orders them by number, not by
				// their place in the list.
				sheet.Texts[text.No] = text;
			}
			
			// Without a selector object, Selector keeps its default, and the player reads a null
			// Selector as a sheet with no choice.
			Dictionary<string, object> selector = Get(d, "selector") as Dictionary<string, object>;
			if(selector != null) {
				sheet.Selector = new VStory.Selector();
				sheet.Selector.BeginNo = GetInt(selector, "begin_no");
				foreach(object o in GetList(selector, "choices")) {
					Dictionary<string, object> c = o as Dictionary<string, object>;
					VStory.Choice choice = new VStory.Choice();
					choice.Text = GetString(c, "text");
					// A zero left here is read by VStoryPlayer.SwitchChoice as this sheet, or as
					// the sheet's first text.
					choice.NextTextNo = GetInt(c, "next_text_no");
					choice.NextSheetNo = GetInt(c, "next_sheet_no");
					choice.Point = GetInt(c, "point");
					sheet.Selector.Choices.Add(choice);
				}
			}
			return sheet;
		}
		
		/// <summary>
		/// A missing field gives null, 0 or false, and the Parse methods turn null into None, so
		/// every missing field keeps the class's default.
		/// </summary>
		private VStory.Text ToText(Dictionary<string, object> d)
		{
			VStory.Text text = new VStory.Text();
			text.No = GetInt(d, "no");
			List<object> lines = Get(d, "lines") as List<object>;
			if(lines != null) {
				// Lines that are not strings become null entries instead of being dropped.
				text.Lines = lines.ConvertAll(o => o as string).ToArray();
			}
			// Only a value that reads as 1 sets the flag; 2 or "yes" leave it false.
			text.IsEnd = GetInt(d, "end") == 1;
			
			text.BackImg = GetString(d, "back_img");
			text.CharImgLeft = GetString(d, "char_img_left");
			text.CharImgRight = GetString(d, "char_img_right");
			text.AccessoryImg1 = GetString(d, "accessory_img1");
			text.AccessoryImg2 = GetString(d, "accessory_img2");
			text.Voice = GetString(d, "voice");
			
			text.ParseMode(GetString(d, "mode"));
			text.ParseBlind(GetString(d, "blind"));
			text.ParseScroll(GetString(d, "scroll"));
			text.ParseFontSize(GetString(d, "font_size"));
			
			text.IsFlash = GetInt(d, "flash") == 1;
			text.IsDeviceVibrating = GetInt(d, "device_vibrate") == 1;
			text.IsCharacterVibrating = GetInt(d, "char_vibrate") == 1;
			text.IsTextVibrating = GetInt(d, "text_vibrate") == 1;
			return text;
		}
		
		private object Get(Dictionary<string, object> d, string key)
		{
			object o;
			// TryGetValue leaves o null when the key is absent; d itself must not be null.
			d.TryGetValue(key, out o);
			return o;
		}
		
		private string GetString(Dictionary<string, object> d, string key)
		{
			return Get(d, key) as string;
		}
		
		/// <summary>
		/// Read as VConfig reads its flags, so 1 and "1" both give 1. Anything else gives 0.
		/// </summary>
		private int GetInt(Dictionary<string, object> d, string key)
		{
			object o = Get(d, key);
			int n;
			// ToString covers MiniJson's long and a string alike; a double such as 1.5 gives
			// "1.5", which int.TryParse rejects, so 0, as does any value beyond the int range.
			if(o != null && int.TryParse(o.ToString(), out n)) {
				return n;
			}
			return 0;
		}
		
		private List<object> GetList(Dictionary<string, object> d, string key)
		{
			// A missing or non-list value gives a new empty list, so the loops in Load and ToSheet
			// run zero times.
			return Get(d, key) as List<object> ?? new List<object>();
		}
	}
}
