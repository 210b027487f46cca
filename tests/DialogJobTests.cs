/*
 * Drives the story scene through Player and checks, one job per test, how the menu, options, skip,
 * auto, history and finish dialogs react to sent messages, taps and frames. Each test starts
 * scenario 110000011 and waits until a line is drawn. It then sends dialog messages by name with
 * Do and counts frames before checking positions, panels and the story text. Each Player is
 * disposed at the end of its using block, which stops its server and resets the engine state that
 * the next test reads.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The jobs of the menu and the dialogs it opens (options, skip, auto, history, finish), and the host's quit.</summary>
	public class DialogJobTests
	{
		/// <summary>
		/// Horizontal offset of the menu object: 0 while closed and -220 once fully open, as the
		/// tests below assert.
		/// </summary>
		static float MenuX { get { return GameObject.Find("NMenuDialog").transform.localPosition.x; } }

		/// <summary>
		/// Tint of a named sprite; the options test reads its alpha to see the chosen transparency.
		/// </summary>
		static Color Color(string sprite) { return GameObject.Find(sprite).GetComponent<UISprite>().color; }

		[Fact]
		public void MenuSlidesOpenStopsSkipAndATapClosesIt()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				Assert.False(NMenuDialog.Singleton().IsShown());
				Assert.Equal(0f, MenuX, 2);
				// Skip is pressed while the menu is still closed; the assertions after the drag
				// show that opening the menu hides the skip panel again.
				p.Do("send NMenuDialog OnPressSkip");
				Assert.True(p.Active("SkipPanel"));

				// A leftward drag of 40 opens the menu. After 5 frames it is mid-slide, strictly
				// between 0 and -220, and after 20 frames in all it rests at -220.
				p.Do("send NMenuDialog OnDrag -40,0");
				Assert.True(NMenuDialog.Singleton().IsShown());
				Assert.False(p.Active("SkipPanel"));
				p.Frames(5);
				Assert.InRange(MenuX, -219f, -1f);
				p.Frames(15);
				Assert.Equal(-220f, MenuX, 2);

				// A tap on the story while the menu is open only closes it, sliding back to 0
				// within 20 frames.
				p.Tap();
				p.Frames(20);
				Assert.False(NMenuDialog.Singleton().IsShown());
				Assert.Equal(0f, MenuX, 2);
				// neither skip nor the closing tap moved the story on
				Assert.StartsWith("The morning sun", p.Settled());

				// A press with true also opens the menu, and a rightward drag of 40 closes it
				// again.
				p.Do("send NMenuDialog OnPress true");
				p.Frames(20);
				Assert.Equal(-220f, MenuX, 2);
				p.Do("send NMenuDialog OnDrag 40,0");
				p.Frames(20);
				Assert.False(NMenuDialog.Singleton().IsShown());
				Assert.Equal(0f, MenuX, 2);
			}
		}

		[Fact]
		public void OptionsApplyTransparencyAndAreReadBackAtTheNextStart()
		{
			// A fresh data folder shared by both Players, so the options saved by the first run
			// are what the second run reads; finally deletes it even when an assertion fails.
			string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dialog-test-" + Guid.NewGuid().ToString("N"))).FullName;
			try
			{
				using (var p = new Player(data: data).Start("110000011"))
				{
					p.Until(() => p.Text != null);
					p.Do("send NMenuDialog OnPressOption");
					Assert.True(p.Active("OptionPanel"));
					// The slider value 0.6 is expected as the text background alpha here and as
					// the stored back-board alpha in the second run.
					p.Do("slide 0.6");
					p.Do("send NOptionDialog OnPressVibrationOff");
					p.Do("send NOptionDialog OnPressClose");
					p.Frames(1);
					Assert.False(p.Active("OptionPanel"));
					Assert.Equal(0.6f, Color("TextBackground").a, 3);
					Assert.True(p.Printed("AudioSource.Play: se_02"));
				}
				using (var p = new Player(data: data).Start("110000011"))
				{
					p.Until(() => p.Text != null);
					// Reads the options back from the handler singleton of the second run, which
					// loaded them from the same data folder.
					GuiCommunicator.OptionMessage option = StoryHandler.Singleton().Option;
					Assert.Equal(0.6f, option.BackBoardColor.a, 3);
					Assert.False(option.EnableVibrate);
					Assert.Equal(0.6f, Color("TextBackground").a, 3);
					// the device vibration text (1/7) keeps the device still
					p.ReadUntil("The floor shakes.");
					Assert.False(p.Printed("Handheld.Vibrate"));
				}
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public void SkipAdvancesByItselfUntilATap()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				// Opens the menu first and waits 20 frames for the slide, so skip is pressed on an
				// open menu.
				p.Do("send NMenuDialog OnPress true");
				p.Frames(20);
				p.Do("send NMenuDialog OnPressSkip");
				Assert.True(p.Active("SkipPanel"));
				// at 10x both lines of 1/1 and their waits pass in 30 frames; at 1x not even one
				p.Frames(30);
				Assert.StartsWith("Mia:", p.Text);

				// A tap stops skip; the text then stays the same through 120 more frames, so
				// nothing moves on by itself.
				p.Tap();
				Assert.False(p.Active("SkipPanel"));
				string line = p.Settled();
				p.Frames(120);
				Assert.Equal(line, p.Text);
			}
		}

		[Fact]
		public void AutoAdvancesAfterTheWaitAndItsIndicatorCyclesTheSpeed()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				p.Do("send NMenuDialog OnPressAuto");
				Assert.True(p.Active("AutoPanel"));
				Assert.True(p.Active("AutoSpeedLow"));
				// the low speed waits 400 frames after the line
				p.Frames(350);
				Assert.StartsWith("The morning sun", p.Text);
				p.Frames(100);
				Assert.StartsWith("A letter lies", p.Text);

				// Each press on the indicator moves to the next speed, low to normal to high and
				// back to low, with exactly one speed object active after each press.
				foreach (string speed in new[] { "AutoSpeedNormal", "AutoSpeedHigh", "AutoSpeedLow" })
				{
					p.Do("send NAutoPlayDialog OnPress");
					p.Frames(1);
					Assert.Equal(new[] { speed }, new[] { "AutoSpeedLow", "AutoSpeedNormal", "AutoSpeedHigh" }.Where(p.Active));
				}

				p.Tap();
				Assert.False(p.Active("AutoPanel"));
				string line = p.Settled();
				// 450 frames is longer than the 400-frame low wait, so an unchanged text shows
				// that auto really stopped.
				p.Frames(450);
				Assert.Equal(line, p.Text);
			}
		}

		[Fact]
		public void HistoryShowsTheLinesReadNewestFirstAndPagesBetweenTheEnds()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				p.ReadUntil("Mia: Good morning!");
				p.Do("send NMenuDialog OnPressHistory");
				p.Frames(1);
				Assert.True(p.Active("HistoryPanel"));
				// The label holds the latest page with its lines in reading order; Next is hidden
				// on this page.
				Assert.Equal("Mia: Good morning!\nMia: Did you see the letter?", p.Drawn("Label").Single());
				Assert.False(p.Active("HistoryNext"));

				// Previous moves to the older page. There Previous hides and Next shows, and a
				// further Previous leaves the page unchanged.
				p.Do("send NHistoryDialog OnPrevious");
				p.Frames(1);
				Assert.Equal("The morning sun fills the small room.\nA letter lies on the table.", p.Drawn("Label").Single());
				Assert.False(p.Active("HistoryPrevious"));
				Assert.True(p.Active("HistoryNext"));
				p.Do("send NHistoryDialog OnPrevious");
				p.Frames(1);
				Assert.StartsWith("The morning sun", p.Drawn("Label").Single());

				// Next and then a rightward drag of 20 end on the oldest page again, so the drag
				// pages back.
				p.Do("send NHistoryDialog OnNext");
				p.Do("send NHistoryDialog OnPress true");
				p.Do("send NHistoryDialog OnDrag 20,0");
				p.Frames(1);
				Assert.StartsWith("The morning sun", p.Drawn("Label").Single());

				p.Do("send NHistoryDialog OnClose");
				p.Frames(1);
				Assert.False(p.Active("HistoryPanel"));
				Assert.StartsWith("Mia: Good morning!", p.Text);
			}
		}

		[Fact]
		public void FinishNoGoesBackToTheStoryAndYesReturnsToTheHost()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				p.Do("send NMenuDialog OnPressFinish");
				Assert.True(p.Active("FinishPanel"));
				// No closes the dialog and the story goes on as usual: a tap gives the next line
				// and nothing is sent to the host.
				p.Do("send NFinishDialog OnNo");
				Assert.False(p.Active("FinishPanel"));
				p.Settled();
				p.Tap();
				Assert.StartsWith("A letter lies", p.Settled());
				Assert.False(p.Printed("startActivity"));

				p.Do("send NMenuDialog OnPressFinish");
				// Yes prints an activity start for the host with extra data carrying
				// return_view_id 1.
				p.Do("send NFinishDialog OnYes");
				Assert.False(p.Active("FinishPanel"));
				Assert.True(p.Printed("startActivity: com.example.host/"));
				lock (EngineHost.Output)
					Assert.Contains(EngineHost.Output, l => l.StartsWith("  extra put_extra_unity_data={") && l.Contains("\"return_view_id\":\"1\""));
			}
		}

		[Fact]
		public void QuitEndsTheProgram()
		{
			using (var p = new Player().Start("110000011"))
			{
				p.Until(() => p.Text != null);
				// Sent straight to the host; the command is expected to return false and the
				// engine to be quitting, with Application.Quit printed.
				Assert.False(p.Host.Command("send StoryHandler Quit x"));
				Assert.True(EngineHost.IsQuit);
				Assert.True(p.Printed("Application.Quit"));
			}
		}
	}
}
