/*
 * Plays whole stories through the scene and a GameServer loaded with a copy of the sample data,
 * and checks what the host, the server and the user see along the way. Loading, downloads and
 * effects run over frames, so tests mostly wait with Until or TapUntil on drawn text, request
 * logs, printed engine output or cache files. Some tests start without a server and point the
 * domain at a free port, to force the bundled story or the error paths.
 */
using System.IO;
using Calbezo;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The jobs from the host's config to the end of a story (config, server and bundled stories, reading, effects, choices, next story, errors, no storage, debug window), through the example's scene.</summary>
public class StoryJobTests
{
	[Fact]
	public void HostConfigFitsTheDisplayAndRequestsTheFirstStory()
	{
		// Starting with no config sends no request and shows no text until the host sends Load.
		using (Player p = new Player().Start(null))
		{
			p.Frames(5);
			Assert.Empty(p.Server.Requests);
			Assert.Null(p.Text);

			p.Do("send StoryHandler Load " + p.Config("110000011"));
			p.Until(() => p.Requested("GET /script/1/110000011.dat"));
			Assert.True(NTextDialog.Singleton().TextAreaRect.width > 0);
			Assert.True(NTextDialog.Singleton().TextAreaRect.height > 0);
		}
	}

	[Fact]
	public void StoryFromTheServerIsCachedPlayedAndFollowersPreDownloaded()
	{
		using (Player p = new Player().Start("110000011"))
		{
			string cache = p.Folder("cache");
			Assert.True(p.Active("LoadingPanel"));
			// Waits until both the played story and its preloaded follower 110000012 are drawn and
			// in the cache.
			p.Until(() => p.Text != null && File.Exists(Path.Combine(cache, "110000012.dat")));
			Assert.StartsWith("The", p.Text);
			Assert.False(p.Active("LoadingPanel"));
			Assert.True(p.Requested("POST /cgi-bin/appli/appli_get_follow_scenario.cgi"));
			// The played story's cache file is expected to disappear afterwards.
			p.Until(() => !File.Exists(Path.Combine(cache, "110000011.dat")));
		}
	}

	[Fact]
	public void BundledStoryPlaysWithTheServerDown()
	{
		using (Player p = new Player(server: false))
		{
			p.Host.Start(p.Config("110000013", "http://127.0.0.1:" + GameServer.FreePort() + "/"));
			p.Until(() => p.Text != null);
			p.ReadUntil("This story comes with the app.");
			Assert.Equal("bg04", p.Texture("Background"));
		}
	}

	[Fact]
	public void ReadingStreamsTextLineByLineAndShowsImagesAndVoice()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			// The first line is still streaming; one tap completes it and a second tap moves on.
			Assert.True(p.Text.Length < "The morning sun fills the small room.".Length);
			p.Tap();
			Assert.Equal("The morning sun fills the small room.", p.Text);
			p.Tap();
			Assert.True(p.Text.Length < "A letter lies on the table.".Length);
			Assert.Equal("bg01", p.Texture("Background"));
			// The second line's voice plays and its file is found in the cache folder.
			p.Until(() => p.Printed("AudioSource.Play: v01"));
			Assert.True(File.Exists(Path.Combine(p.Folder("cache"), "v01.wav")));

			p.ReadUntil("Leo: Nice to meet you.");
			Assert.Equal("chara01", p.Texture("CharacterLeft"));
			Assert.Equal("chara02", p.Texture("CharacterRight"));
			Assert.Null(p.Texture("CharacterCenter"));
			p.ReadUntil("A red ribbon");
			Assert.Equal("acc01", p.Texture("AccessoryBack"));
		}
	}

	[Fact]
	public void EachEffectRuns()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.ReadUntil("It looks very old.");
			// The blind effect turns on after this line and is still on at the later one.
			p.Until(() => BlindShatterEffect.Singleton().IsOn());
			p.ReadUntil("The lights go out");
			Assert.True(BlindShatterEffect.Singleton().IsOn());

			p.ReadUntil("A flash of lightning");
			// The flash object's y is expected at one of two values.
			Assert.Contains(new[] { 0.5f, 1.5f }, y => y == GameObject.Find("FlashEffect").transform.position.y);

			p.ReadUntil("The floor shakes.");
			Assert.True(p.Printed("Handheld.Vibrate"));

			p.ReadUntil("Leo jumps in surprise.");
			p.Frames(2);
			// Two frames after the line the vibrating character has left x 0.5; the text rect
			// moves the same way for shaking text.
			Assert.NotEqual(0.5f, GameObject.Find("CharacterCenter").transform.position.x);

			Rect origin = NTextDialog.Singleton().TextAreaRect;
			p.ReadUntil("I-I am not scared!");
			p.Frames(2);
			Assert.NotEqual(origin.x, NTextDialog.Singleton().TextAreaRect.x);

			p.ReadUntil("OPEN IT!");
			Assert.Equal(GuiConfig.Singleton().BigFontSize, NTextDialog.Singleton().FontStyle.fontSize);

			p.ReadUntil("The storm passes.");
			p.Frames(6);
			// Six frames after the line, no text is drawn.
			Assert.Null(p.Text);

			p.ReadUntil("Outside, the sky");
			Assert.True(ScrollEffect.Singleton().IsOn());
			Assert.Equal(8, GameObject.Find("ScrollEffect").guiTexture.texture.height);
		}
	}

	[Fact]
	public void ChoiceContinuesAtItsTextAndIsSentAsTheAnswer()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.TapUntil(() => NSelectorDialog.Singleton().IsShown());
			p.Frames(1);
			// The choices are drawn as labels in order.
			Assert.Equal(new[] { "Open the letter", "Keep it closed" }, p.Drawn("Label").ToArray());

			p.Do("send NSelectorDialog OnPress1");
			Assert.True(p.Printed("AudioSource.Play: se_03"));
			p.Until(() => p.Text != null && p.Text.StartsWith("You put"));
			p.TapUntil(() => p.Requested("POST /cgi-bin/appli/appli_user_play_check.cgi"));
			// Picking index 1 reaches the play check with the choice sent as JSON mapping "1" to
			// 1; Requested decodes the form body.
			p.Until(() => p.Requested("choice_answer={\"1\":1}"));
		}
	}

	[Fact]
	public void NextStoryStartsFromTheCacheAndClearReturnsToTheHost()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.TapUntil(() => NSelectorDialog.Singleton().IsShown());
			// with no sound player in the scene the pick still plays the select sound
			Object.Destroy(Object.FindObjectOfType(typeof(SoundEffectPlayer)));
			p.Do("send NSelectorDialog OnPress0");
			Assert.True(p.Printed("AudioSource.Play: se_03"));
			p.ReadUntil("A week later");
			// The follower was fetched once, by the preload, and the next story then starts from
			// the cache with no second request.
			lock (p.Server.Requests) Assert.Single(p.Server.Requests, r => r.Contains("/script/1/110000012.dat"));

			p.TapUntil(() => p.Printed("startActivity"));
			// The return to the host carries the next scenario id and clear flag 1.
			Assert.True(p.Printed("\"scenario_id\":\"110000012\""));
			Assert.True(p.Printed("\"clear_flag\":\"1\""));
		}
	}

	[Fact]
	public void ErrorsShowRetryAndFinishAndAreReported()
	{
		using (Player p = new Player().Start("110000099"))
		{
			// 110000099 is not on the server, so loading fails; the error screen gets 30 seconds
			// to appear.
			p.Until(() => p.Drawn("Button").Contains("Retry"), 30);
			Assert.Contains("Failed to read data. Trying to reconnect.", p.Drawn("Label"));
			p.Until(() => p.Requested("error_report=UNITY/CanNotDownloadStory"));

			// Copying a story under the missing name lets the retry succeed.
			File.Copy(Path.Combine(p.Folder("server"), "script/1/110000012.dat"), Path.Combine(p.Folder("server"), "script/1/110000099.dat"));
			p.ClickButton("Retry");
			p.Until(() => p.Text != null && p.Text.StartsWith("A week"));

			// 110000099 is not in the play check's table, so the check fails at the end
			p.TapUntil(() => p.Drawn("Button").Contains("Finish"));
			p.Until(() => p.Requested("CanNotCheckUserPlay"));
			p.ClickButton("Finish");
			Assert.True(p.Printed("put_extra_unity_data={"));
		}
	}

	[Fact]
	public void NoWritableStorageShowsError4004()
	{
		// No folder can be created under /dev/null, so no storage is writable and the 4004 error
		// text shows.
		using (Player p = new Player(server: false, cache: "/dev/null/cache", data: "/dev/null/data"))
		{
			p.Start(null);
			p.Frames(1);
			Assert.Contains(VError.Get(VError.CAN_NOT_WRITE).ForEnglish, p.Drawn("Label"));
		}
	}

	[Fact]
	public void DebugWindowLoadsTypedScenarioPrintsAndQuits()
	{
		using (Player p = new Player())
		{
			// The domain has an extra path segment, which the info button later prints after
			// "seed=".
			p.Host.Start(p.Config("110000011", p.Url + "testserver.example/"));
			p.Until(() => p.Text != null);
			Assert.Equal(new[] { "1", "110000011" }, p.Drawn("TextField").ToArray());

			// Clicks a text field, types another scenario id and loads it.
			p.Do("click 60 20");
			p.Do("type 110000013");
			p.ClickButton("load");
			p.Until(() => p.Text != null && p.Text.StartsWith("This story"));

			p.ClickButton("info");
			Assert.True(p.Printed("seed=" + p.Url + "testserver.example/"));
			// The error button only has to print something.
			int printed = EngineHost.Output.Count;
			p.ClickButton("error");
			Assert.True(EngineHost.Output.Count > printed);
			p.ClickButton("fin.");
			Assert.True(EngineHost.IsQuit);
		}
	}
}
