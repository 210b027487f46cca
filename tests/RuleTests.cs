/*
 * Checks single rules behind the jobs: which character slot gets the image, how history drags
 * page, how VGuiLabel wraps and aligns glyphs, how dialog singletons are found per type, and how a
 * reload during auto and big text wrap behave. Tests that build their own objects reset the engine
 * before and after, because its scene state is shared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Rules of the scripts that the jobs rest on: the handler's images and text stream, the history's paging and the label's wrap.</summary>
public class RuleTests
{
	[Fact]
	public void CentredCharacterIsTheOneNamedWhenTheOtherSideIsEmpty()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.ReadUntil("Mia: Good morning!");
			Assert.Equal("chara01", p.Texture("CharacterCenter"));
			Assert.Null(p.Texture("CharacterLeft"));
			Assert.Null(p.Texture("CharacterRight"));
		}
	}

	[Fact]
	public void HistoryDragPagesByDirectionAndShortDragsDoNothing()
	{
		using (Player p = new Player(server: false))
		{
			// The domain points at a free port with no server, so only the bundled story can load;
			// the history dialog is then shown directly with three pages.
			p.Host.Start(p.Config("110000013", "http://127.0.0.1:" + GameServer.FreePort() + "/"));
			NHistoryDialog.Singleton().Show(new List<string> { "first", "second", "third" });
			// Drags of 20 page: a positive drag goes to the older page and stops at the oldest, a
			// negative one goes to the newer page. Drags of 3 change nothing.
			string[] shown = new[] { "20,0", "20,0", "3,0", "-3,0", "-20,0" }.Select(drag => {
				p.Do("send NHistoryDialog OnPress true");
				p.Do("send NHistoryDialog OnDrag " + drag);
				p.Frames(1);
				return p.Text;
			}).ToArray();
			Assert.Equal(new[] { "second", "first", "first", "first", "second" }, shown);
		}
	}

	class LabelScript : MonoBehaviour
	{
		/// <summary>
		/// At 50 wide, five size-10 glyphs fit on a line, as the wrap test asserts.
		/// </summary>
		public Rect Rect = new Rect(0, 0, 50, 100);
		public TextAnchor Alignment;
		void OnGUI() { VGuiLabel.Show(Rect, "abcdefghij", new GUIStyle { fontSize = 10, alignment = Alignment }); }
	}

	[Fact]
	public void LabelWrapsWhenTheNextGlyphWouldPassTheRightEdge()
	{
		EngineHost.Reset();
		VGuiLabel.AreOneByteCharacters = false;
		new GameObject("label").AddComponent<LabelScript>();
		EngineHost.Frame();
		List<GUI.Drawing> glyphs = EngineHost.Drawn.ToList();
		Assert.All(glyphs, g => Assert.True(g.Rect.x < 50));
		Assert.Equal(new[] { 0f, 0f, 0f, 0f, 0f, 12f, 12f, 12f, 12f, 12f }, glyphs.Select(g => g.Rect.y).ToArray());
		EngineHost.Reset();
	}

	[Fact]
	public void LabelMovesShortTextDownByItsAlignmentAndDrawsNothingInARectNarrowerThanAGlyph()
	{
		EngineHost.Reset();
		VGuiLabel.AreOneByteCharacters = false;
		LabelScript label = new GameObject("label").AddComponent<LabelScript>();
		// ten glyphs at five a line count as three lines of 12, so 36 of the rect's 100
		float[] top = new[] { TextAnchor.MiddleLeft, TextAnchor.LowerLeft }.Select(a => {
			label.Alignment = a;
			EngineHost.Frame();
			return EngineHost.Drawn[0].Rect.y;
		}).ToArray();
		// Middle: (100 - 36) / 2 = 32; lower: 100 - 36 = 64.
		Assert.Equal(new[] { 32f, 64f }, top);

		// A rect 5 wide cannot hold a glyph, so nothing is drawn and no exception is logged.
		label.Rect = new Rect(0, 0, 5, 100);
		EngineHost.Frame();
		Assert.Empty(EngineHost.Drawn);
		Assert.DoesNotContain(EngineHost.Output, line => line.Contains("Exception"));
		EngineHost.Reset();
	}

	class FirstDialog : BaseDialog {}
	class SecondDialog : BaseDialog {}

	[Fact]
	public void ADialogsSingletonIsTheOneOfItsOwnType()
	{
		EngineHost.Reset();
		GameObject dialogs = new GameObject("dialogs");
		FirstDialog first = dialogs.AddComponent<FirstDialog>();
		SecondDialog second = dialogs.AddComponent<SecondDialog>();
		// Both dialogs sit on one object; each Singleton call returns the component of the type
		// asked for, whatever the order of calls.
		Assert.Same(second, SecondDialog.Singleton<SecondDialog>());
		Assert.Same(first, FirstDialog.Singleton<FirstDialog>());
		Assert.Same(second, SecondDialog.Singleton<SecondDialog>());
		EngineHost.Reset();
	}

	[Fact]
	public void AddNewLineKeepsTheTextBeforeALineBreak()
	{
		// The space after the line break is dropped from the wrapped text.
		string text = VGuiLabel.AddNewLine(new Rect(0, 0, 320, 100), "Mia: Good morning!\n How are you today?", new GUIStyle { fontSize = 16 });
		Assert.Equal("Mia: Good morning!\nHow are you today?", text);
	}

	[Fact]
	public void ANewLoadAfterAutoHidesTheAutoPanelAndAdvancesAFullyStreamedLineAtOneTap()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.Do("send NMenuDialog OnPressAuto");
			// Loading again while auto is on hides the auto panel, so one tap after the line
			// settles advances it.
			p.Do("send StoryHandler Load " + p.Config("110000011"));
			p.Until(() => p.Text != null);
			Assert.False(p.Active("AutoPanel"));
			p.Settled();
			p.Tap();
			Assert.StartsWith("A letter lies", p.Settled());
		}
	}

	[Fact]
	public void ABigTextsFirstLineIsWrappedForTheBigSize()
	{
		using (Player p = new Player().Start("110000011"))
		{
			p.Until(() => p.Text != null);
			p.ReadUntil("OPEN IT!");
			// At the big size the line wraps after "THE".
			Assert.Equal("OPEN IT! OPEN THE LETTER BEFORE THE\nSTORM COMES!", p.Settled());
		}
	}
}
