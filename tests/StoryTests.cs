/*
 * Unit tests of the story model without the scene: VConfig JSON parsing and output, VStoryLoader
 * reading a version 3.0 story, and VStoryPlayer walking sheets, texts, selectors and choices.
 * Stories are parsed from inline JSON through StoryLoaderTests.Load, which the player tests share.
 * Each StoryPlayerTests instance gets its own temp folder, passed to the player as TempDir and
 * deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Calbezo;
using Xunit;

namespace Tests
{
	public class ConfigJsonTests
	{
		[Fact]
		public void ParseReadsNumbersFlagsAndDisplayFit()
		{
			VConfig c = new VConfig();
			// Set to true first, so the test shows that a 0 in the JSON clears it.
			c.IsNextFreePlay = true;
			c.Parse("""
				{ "dlap_uid": 12345678901234567, "gstory_type_id": 2, "clear_flag": 1,
				  "free_play_end_flag": "1", "next_free_play_flag": 0, "display_fit": "width_height" }
				""");
			
			// A long integer must come through as an integer, not as a rounded double.
			Assert.Equal("12345678901234567", c.DlapUid);
			// A numeric id is read as a string.
			Assert.Equal("2", c.GstoryTypeId);
			Assert.True(c.IsClear);
			// A flag written as the string "1" counts the same as the number 1.
			Assert.True(c.IsFreePlayEnd);
			Assert.False(c.IsNextFreePlay);
			Assert.Equal(VConfig.DisplayFitCode.WIDTH_HEIGHT, c.DisplayFit);
		}
		
		[Fact]
		public void ToJsonRoundTrips()
		{
			VConfig c = new VConfig();
			c.TempDir = "/tmp/x";
			// Quotes and non-ASCII characters must survive escaping and parsing back.
			c.DlapUid = "user \"1\" ユーザー";
			c.ScenarioId = "105";
			c.IsClear = true;
			
			string json = c.ToJson();
			Dictionary<string, object> dic = (Dictionary<string, object>)MiniJson.Deserialize(json);
			VConfig back = VConfig.Factory(json);
			
			// Flags are written as "1" or "0" strings; TempDir and an unset next scenario are left
			// out of the JSON.
			Assert.Equal("1", dic[VConfig.CLEAR_PARAM]);
			Assert.Equal("0", dic[VConfig.SCENARIO_PLAY_END_PARAM]);
			Assert.False(dic.ContainsKey(VConfig.TEMP_DIR));
			Assert.False(dic.ContainsKey(VConfig.NEXT_SCENARIO_PARAM));
			Assert.Equal(c.DlapUid, back.DlapUid);
			Assert.Equal("105", back.ScenarioId);
			Assert.True(back.IsClear);
			Assert.False(back.IsPlayEnd);
		}
	}
	
	public class StoryLoaderTests
	{
		public static VStory Load(string json)
		{
			VStoryLoader loader = new VStoryLoader();
			// After this call only version 3.0 files are accepted, as the loader tests below show.
			loader.SetVersion30();
			VStory story = loader.Load(Encoding.UTF8.GetBytes(json));
			// The loader is cleared, yet the returned story is used afterwards.
			loader.Clear();
			return story;
		}
		
		[Fact]
		public void LoadsFullFile()
		{
			VStory story = Load("""
				{ "version": "3.0", "game_name": "Sea", "game_id": 7, "app_name": 1, "play_max": 3, "text_image": "frame.png",
				  "view_names": ["Top"],
				  "resources": [ { "name": "Bg01.PNG", "data": "AQID" } ],
				  "sheets": [ { "no": 1, "next_no": 2,
				      "texts": [ { "no": 1, "lines": ["a", "b"], "end": 1,
				          "back_img": "Bg01.PNG", "char_img_left": "", "char_img_right": "c.png", "accessory_img1": "x.png", "accessory_img2": "y.png",
				          "voice": "v01.wav", "mode": "FullScreen", "blind": "IN", "scroll": "B-T", "font_size": "BIG",
				          "flash": 1, "device_vibrate": 1, "char_vibrate": 1, "text_vibrate": 1 },
				        { "no": 2, "lines": ["c"], "flash": 0, "text_vibrate": "1" } ],
				      "selector": { "begin_no": 2, "choices": [ { "text": "Go", "next_text_no": 4, "next_sheet_no": 3, "point": 10 } ] } } ] }
				""");
			
			Assert.Equal("Sea", story.GameName);
			Assert.Equal(7, story.GameId);
			Assert.Equal(3, story.PlayMax);
			Assert.Equal("frame.png", story.TextImage);
			Assert.Equal(new[] { "Top" }, story.ViewNames);
			
			// Resources are keyed by their name as written; the extension comes back lower case,
			// and the data field comes back as the bytes 1, 2, 3.
			VStory.Resource r = story.Resources["Bg01.PNG"];
			Assert.Equal("png", r.Ext);
			Assert.Equal(new byte[] { 1, 2, 3 }, r.Data);
			
			// Sheets and texts are keyed by their no values, not by list position.
			VStory.Sheet sheet = story.Sheets[1];
			Assert.Equal(2, sheet.NextNo);
			VStory.Text t = sheet.Texts[1];
			Assert.Equal(new[] { "a", "b" }, t.Lines);
			Assert.True(t.IsEnd);
			Assert.Equal("Bg01.PNG", t.BackImg);
			// An empty string stays empty, unlike a missing field, which stays null.
			Assert.Equal("", t.CharImgLeft);
			Assert.Equal("c.png", t.CharImgRight);
			Assert.Equal("x.png", t.AccessoryImg1);
			Assert.Equal("y.png", t.AccessoryImg2);
			Assert.Equal("v01.wav", t.Voice);
			Assert.Equal(VStory.Text.ModeType.FullScreen, t.Mode);
			Assert.Equal(VStory.Text.EffectType.In, t.Blind);
			// "B-T" maps to B2T.
			Assert.Equal(VStory.Text.ScrollType.B2T, t.Scroll);
			Assert.Equal(VStory.Text.Size.Big, t.FontSize);
			Assert.True(t.IsFlash && t.IsDeviceVibrating && t.IsCharacterVibrating && t.IsTextVibrating);
			
			// Missing fields keep the defaults; a flag is set by 1 only, written as number or string.
			VStory.Text plain = sheet.Texts[2];
			Assert.False(plain.IsEnd);
			Assert.False(plain.IsFlash);
			Assert.True(plain.IsTextVibrating);
			Assert.Null(plain.BackImg);
			Assert.Equal(VStory.Text.ModeType.None, plain.Mode);
			Assert.Equal(VStory.Text.EffectType.None, plain.Blind);
			Assert.Equal(VStory.Text.ScrollType.None, plain.Scroll);
			
			Assert.Equal(2, sheet.Selector.BeginNo);
			VStory.Choice choice = Assert.Single(sheet.Selector.Choices);
			Assert.Equal("Go", choice.Text);
			Assert.Equal(4, choice.NextTextNo);
			Assert.Equal(3, choice.NextSheetNo);
			Assert.Equal(10, choice.Point);
		}
		
		[Fact]
		public void ReturnsNullForWrongVersionOrNotJson()
		{
			// A wrong version and a body that is not JSON both give null.
			Assert.Null(Load("""{ "version": "2.0", "sheets": [] }"""));
			Assert.Null(Load("<html>not found</html>"));
		}
	}
	
	public class StoryPlayerTests : IDisposable
	{
		// Sheet 1 lists its texts out of order; sheet 2's selector follows text 2; sheet 3 ends at
		// text 1 although text 2 follows; sheet 4 points at a sheet that is not there.
		private const string STORY = """
			{ "version": "3.0",
			  "resources": [ { "name": "v01.wav", "data": "AQID" }, { "name": "bg01.png", "data": "BAU=" } ],
			  "sheets": [
			    { "no": 1, "next_no": 2, "texts": [ { "no": 3, "lines": ["b"] }, { "no": 1, "lines": ["a1", "a2"], "voice": "v01.wav" } ] },
			    { "no": 2, "next_no": 3, "texts": [ { "no": 1, "lines": ["c"] }, { "no": 2, "lines": ["d"] } ],
			      "selector": { "begin_no": 2, "choices": [ { "text": "on", "next_text_no": 0, "next_sheet_no": 3 },
			                                                { "text": "again", "next_text_no": 2, "next_sheet_no": 0 } ] } },
			    { "no": 3, "next_no": 4, "texts": [ { "no": 1, "lines": ["e"], "end": 1 }, { "no": 2, "lines": ["f"] } ] },
			    { "no": 4, "next_no": 9, "texts": [ { "no": 1, "lines": ["h"] } ] } ] }
			""";
		
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "storytests-" + Guid.NewGuid().ToString("N"));
		private readonly VStoryPlayer _Player = new VStoryPlayer();
		
		public StoryPlayerTests()
		{
			Directory.CreateDirectory(_Dir);
			// TempDir is where LoadStory writes sound resources.
			_Player.LoadConfig(new VConfig { TempDir = _Dir });
			_Player.LoadStory(StoryLoaderTests.Load(STORY));
		}
		
		public void Dispose()
		{
			Directory.Delete(_Dir, true);
		}
		
		private string CurrentLines()
		{
			// Works only while CurrentBand is a text; a selector would fail this cast.
			return string.Join("\n", ((VStory.Text)_Player.CurrentBand).Lines);
		}
		
		[Fact]
		public void ReadsThroughSheetIntoNext()
		{
			_Player.SelectSheet(1);
			// Text 1 plays first although it is listed second.
			Assert.Equal("a1\na2", CurrentLines());
			_Player.Next();
			Assert.Equal("b", CurrentLines());
			// Past the last text, play goes on at the first text of the sheet named by next_no.
			_Player.Next();
			Assert.Equal("c", CurrentLines());
			
			Assert.Equal(VStoryPlayer.PlayerStatus.Playing, _Player.Status);
			// History gets one entry per shown text, with its lines joined by newlines.
			Assert.Equal(new[] { "a1\na2", "b", "c" }, _Player.History);
		}
		
		[Fact]
		public void SelectorWaitsAndChoiceJumps()
		{
			_Player.SelectSheet(2);
			// After text 2, which begin_no names, the selector comes instead of the next text, and
			// Next leaves it in place until a choice is made.
			_Player.Next();
			_Player.Next();
			VStory.Selector selector = Assert.IsType<VStory.Selector>(_Player.CurrentBand);
			_Player.Next();
			Assert.Same(selector, _Player.CurrentBand);
			
			// Sheet 0 means this sheet.
			_Player.SwitchChoice(1);
			Assert.Equal("d", CurrentLines());
			// Choiced maps the sheet number, as a string, to the index of the last choice picked
			// there; the 0 below shows it is overwritten.
			Assert.Equal(1, _Player.Choiced["2"]);
			
			// Text 0 means the first text of the sheet.
			_Player.Next();
			// After "d" the selector comes back; choice 0 goes to sheet 3, and its text 0 gives
			// the first text, "e".
			_Player.SwitchChoice(0);
			Assert.Equal("e", CurrentLines());
			Assert.Equal(0, _Player.Choiced["2"]);
			// "d" is recorded twice: once before the selector and once after the jump back.
			Assert.Equal(new[] { "c", "d", "d", "e" }, _Player.History);
		}
		
		[Fact]
		public void EndOrMissingNextSheetFinishes()
		{
			foreach (int sheet in new[] { 3, 4 })
			{
				// A fresh player per case, so each case starts unfinished.
				VStoryPlayer player = new VStoryPlayer();
				player.LoadConfig(new VConfig { TempDir = _Dir });
				player.LoadStory(StoryLoaderTests.Load(STORY));
				// One Next from sheet 3's end text or from sheet 4's only text finishes the story
				// and leaves no current band.
				player.SelectSheet(sheet);
				player.Next();
				Assert.Equal(VStoryPlayer.PlayerStatus.Finished, player.Status);
				Assert.Null(player.CurrentBand);
			}
		}
		
		[Fact]
		public void TearDownByForceUnloads()
		{
			_Player.SelectSheet(1);
			_Player.TearDownByForce();
			
			Assert.Equal(VStoryPlayer.PlayerStatus.Unloaded, _Player.Status);
			Assert.Null(_Player.CurrentBand);
		}
		
		[Fact]
		public void LoadStoryWritesSoundsToTempDir()
		{
			// Only the sound resource is written, with its decoded bytes; the image file is not
			// written.
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_Dir, "v01.wav")));
			Assert.False(File.Exists(Path.Combine(_Dir, "bg01.png")));
		}
	}
}
