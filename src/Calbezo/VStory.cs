/*
 * Describes a loaded story in memory: sheets keyed by number, each with text bands keyed by number
 * and a selector of choices, plus named binary resources and story-wide properties. Each choice
 * points to the next text and sheet numbers. Text converts its effect settings between script
 * tokens and enums. Each Parse method upper-cases the token before matching, and each To...String
 * method writes the canonical token back, with None giving an empty string.
 */
using UnityEngine;
using System.Collections.Generic;

using Calbezo;

namespace Calbezo
{
	public class VStory
	{
		public class Resource
		{
			public string Name;
			public string Ext;
			public byte[] Data;
		}
		
		public class Sheet
		{
			public int No {
				get;
				set;
			}
			
			public int NextNo {
				get;
				set;
			}
			
			public Dictionary<int, Text> Texts = new Dictionary<int, Text>();
			public Selector Selector;
		}
		
		public class IBand
		{}
		
		public class Text : IBand
		{
			public int No {
				get;
				set;
			}
			public bool IsEnd {
				get;
				set;
			}
			public bool IsDeviceVibrating {
				get;
				set;
			}
			public bool IsCharacterVibrating {
				get;
				set;
			}
			public bool IsTextVibrating {
				get;
				set;
			}
			public bool IsFlash {
				get;
				set;
			}
			public string BackImg {
				get;
				set;
			}
			public string CharImgLeft {
				get;
				set;
			}
			public string CharImgRight {
				get;
				set;
			}
			public string[] Lines {
				get;
				set;
			}
			
			public ModeType Mode;
			/// <summary>
			/// The explicit None matters because In is the first EffectType value, so an unset
			/// field would otherwise mean In; the other enums list None first.
			/// </summary>
			public EffectType Blind = EffectType.None;
			public ScrollType Scroll;
			public Size FontSize;
			
			public string AccessoryImg1;
			public string AccessoryImg2;
			public string Voice;
			
			/// <summary>
			/// These return enum names such as "None" or "B2T", which differ from the script tokens
			/// returned by the To...String methods.
			/// </summary>
			public string ModeString {
				get { return Mode.ToString(); }
			}
			public string BlindString {
				get { return Blind.ToString(); }
			}
			public string ScrollString {
				get { return Scroll.ToString(); }
			}
			public string FontSizeString {
				get { return FontSize.ToString(); }
			}
			
			/// <summary>
			/// Any non-empty value, whatever its text, selects FullScreen.
			/// </summary>
			public void ParseMode(string str)
			{
				if(string.IsNullOrEmpty(str)) {
					Mode = ModeType.None;
				} else {
					Mode = ModeType.FullScreen;
				}
			}
			
			public string ToModeString()
			{
				switch(Mode) {
				case ModeType.FullScreen:
					return "FullScreen";
				default:
					return string.Empty;
				}
			}
			
			public void ParseBlind(string  str)
			{
				// Null is treated as empty, so it falls through to None.
				if(str == null) str = string.Empty;
				str = str.ToUpper();
				if(str == "IN") {
					Blind = EffectType.In;
				} else if(str == "OUT") {
					Blind = EffectType.Out;
				} else {
					Blind = EffectType.None;
				}
			}
			
			public string ToBlindString()
			{
				switch(Blind) {
				case EffectType.In:
					return "IN";
				case EffectType.Out:
					return "OUT";
				default:
					return string.Empty;
				}
			}
			
			public void ParseScroll(string  str)
			{
				if(str == null) str = string.Empty;
				str = str.ToUpper();
				if(str == "B-T") {
					Scroll = ScrollType.B2T;
				} else if (str == "T-B") {
					Scroll = ScrollType.T2B;
				} else if (str == "L-R") {
					Scroll = ScrollType.L2R;
				} else if (str == "R-L") {
					Scroll = ScrollType.R2L;
				} else if (str == "YES") { // for backword conatibility
					Scroll = ScrollType.L2R;
				} else {
					Scroll = ScrollType.None;
				}
			}
			
			public string ToScrollString()
			{
				switch(Scroll) {
				case ScrollType.B2T:
					return "B-T";
				case ScrollType.T2B:
					return "T-B";
				case ScrollType.L2R:
					return "L-R";
				case ScrollType.R2L:
					return "R-L";
				default:
					return string.Empty;
				}
			}
			
			public void ParseFontSize(string  str)
			{
				if(str == null) str = string.Empty;
				str = str.ToUpper();
				// Only "BIG", in any case, is recognised; every other value resets to None.
				if(str == "BIG") {
					FontSize = Size.Big;
				} else {
					FontSize = Size.None;
				}
			}

			public string ToFontSizeString()
			{
				switch(FontSize) {
				case Size.Big:
					return "BIG";
				default:
					return string.Empty;
				}
			}
			
			public enum EffectType {In, Out, None}
			public enum ModeType {None, FullScreen}
			public enum ScrollType {None, B2T, T2B, L2R, R2L}
			public enum Size {None, Big}
		}
		
		public class Selector : IBand
		{
			public int BeginNo;
			public List<Choice> Choices = new List<Choice>();
		}
		
		public class Choice
		{
			public string Text;
			public int NextTextNo;
			public int NextSheetNo;
			public int Point;			
		}
		
		public List<string> ViewNames = new List<string>();
		public Dictionary<string, Resource> Resources = new Dictionary<string, Resource>();
		public Dictionary<int, Sheet> Sheets = new Dictionary<int, Sheet>();
		
		public VStory()
		{}
		
		public string GameName {
			set;
			get;
		}
		
		public int GameId {
			set;
			get;
		}
		
		public int AppName {
			set;
			get;
		}
		
		public int PlayMax {
			set;
			get;
		}
		
		public string TextImage {
			set;
			get;
		}
	}
}
