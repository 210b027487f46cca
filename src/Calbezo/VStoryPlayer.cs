using System.Collections.Generic;
using System.IO;

namespace Calbezo
{
	/// <summary>
	/// Walks a VStory band by band: texts in number order, a sheet's selector after its begin
	/// text, then the next sheet.
	/// </summary>
	public class VStoryPlayer
	{
		private VConfig _Config;
		private VStory _Story;
		private VStory.Sheet _Sheet;
		
		public VStoryPlayer()
		{
			History = new List<string>();
			Choiced = new Dictionary<string, object>();
		}
		
		public PlayerStatus Status {
			get;
			private set;
		}
		
		/// <summary>
		/// A VStory.Text or a VStory.Selector; null when unloaded or finished.
		/// </summary>
		public VStory.IBand CurrentBand {
			get;
			private set;
		}
		
		/// <summary>
		/// The lines of each text shown, joined with "\n".
		/// </summary>
		public List<string> History {
			get;
			private set;
		}
		
		/// <summary>
		/// The chosen index keyed by the selector's sheet number as a string, e.g. "1" = 0.
		/// </summary>
		public Dictionary<string, object> Choiced {
			get;
			private set;
		}
		
		public void LoadConfig(VConfig config)
		{
			_Config = config;
		}
		
		/// <summary>
		/// History and Choiced are replaced, not cleared, because the previous Choiced may still be
		/// in use by VStoryDownload.CheckNextStory. Sound resources are written to the config's
		/// TempDir, where AudioPlayer4c looks for a text's Voice.
		/// </summary>
		public void LoadStory(VStory story)
		{
			_Story = story;
			_Sheet = null;
			CurrentBand = null;
			History = new List<string>();
			Choiced = new Dictionary<string, object>();
			
			foreach(VStory.Resource r in story.Resources.Values) {
				if(r.Ext == "wav" || r.Ext == "mp3" || r.Ext == "ogg") {
					File.WriteAllBytes(Path.Combine(_Config.TempDir, r.Name), r.Data);
				}
			}
			Status = PlayerStatus.Playing;
		}
		
		public void SelectSheet(int no)
		{
			MoveTo(no, 0);
		}
		
		/// <summary>
		/// Does nothing on a Selector, which waits for SwitchChoice.
		/// </summary>
		public void Next()
		{
			VStory.Text text = CurrentBand as VStory.Text;
			if(text == null) return;
			
			if(text.IsEnd) {
				Finish();
				return;
			}
			if(_Sheet.Selector != null && _Sheet.Selector.BeginNo == text.No) {
				CurrentBand = _Sheet.Selector;
				return;
			}
			VStory.Text next = FindText(_Sheet, text.No);
			if(next != null) {
				Show(next);
				return;
			}
			MoveTo(_Sheet.NextNo, 0);
		}
		
		/// <summary>
		/// A next sheet of 0 means this sheet and a next text of 0 means that sheet's first text.
		/// </summary>
		public void SwitchChoice(int index)
		{
			VStory.Choice choice = ((VStory.Selector)CurrentBand).Choices[index];
			Choiced[_Sheet.No.ToString()] = index;
			MoveTo(choice.NextSheetNo == 0 ? _Sheet.No : choice.NextSheetNo, choice.NextTextNo);
		}
		
		public void TearDownByForce()
		{
			_Story = null;
			_Sheet = null;
			CurrentBand = null;
			Status = PlayerStatus.Unloaded;
		}
		
		/// <summary>
		/// Text 0 means the sheet's first text. Finishes the story when the sheet or text is not
		/// there.
		/// </summary>
		private void MoveTo(int sheetNo, int textNo)
		{
			VStory.Sheet sheet;
			VStory.Text text = null;
			if(_Story.Sheets.TryGetValue(sheetNo, out sheet)) {
				if(textNo == 0) {
					text = FindText(sheet, int.MinValue);
				} else {
					sheet.Texts.TryGetValue(textNo, out text);
				}
			}
			if(text == null) {
				Finish();
				return;
			}
			_Sheet = sheet;
			Show(text);
		}
		
		/// <summary>
		/// The lowest-numbered text of the sheet above the given number, or null.
		/// </summary>
		private VStory.Text FindText(VStory.Sheet sheet, int after)
		{
			VStory.Text found = null;
			foreach(VStory.Text t in sheet.Texts.Values) {
				if(t.No > after && (found == null || t.No < found.No)) {
					found = t;
				}
			}
			return found;
		}
		
		private void Show(VStory.Text text)
		{
			CurrentBand = text;
			History.Add(string.Join("\n", text.Lines));
		}
		
		private void Finish()
		{
			CurrentBand = null;
			Status = PlayerStatus.Finished;
		}
		
		public enum PlayerStatus {Unloaded, Playing, Finished}
	}
}
