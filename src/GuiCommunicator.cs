public partial class GuiCommunicator {
	public interface IMessage {}
	public class OptionMessage : IMessage {
		/// <summary>
		/// Settings object for playback speed, the back board and vibration. The constructor reads
		/// the back board and vibration values from PlayerPrefs, and Save writes them back.
		/// CurrentSpeed is neither loaded nor saved, so each new instance starts at ManualLow, the
		/// first Speed value.
		/// </summary>
		private const string BACK_BOARD_COLOR_KEY="back_board_color";
		private const string ENABLE_VIBRATE_KEY="enable_vibrate";
		public Speed CurrentSpeed;
		public UnityEngine.Color BackBoardColor; //文字の後ろにある黒い板の色
		public bool EnableVibrate; //バイブレーションのオンオフ
		public OptionMessage() {
			// Only the alpha is read back; red, green and blue are always zero. With no stored key
			// the alpha is 0, so the board starts fully transparent.
			BackBoardColor=new UnityEngine.Color(0,0,0
				,UnityEngine.PlayerPrefs.GetFloat(BACK_BOARD_COLOR_KEY,0));
			// With no stored key the default 1 gives true; any stored value above zero counts as
			// on.
			EnableVibrate=UnityEngine.PlayerPrefs.GetInt(ENABLE_VIBRATE_KEY,1)>0;
		}
		public void Save() {
			// Only the alpha channel is written, so any colour other than black comes back as
			// black after a reload.
			UnityEngine.PlayerPrefs.SetFloat(BACK_BOARD_COLOR_KEY,BackBoardColor.a);
			UnityEngine.PlayerPrefs.SetInt(ENABLE_VIBRATE_KEY,EnableVibrate?1:0);
			// Flushes the values set above to storage.
			UnityEngine.PlayerPrefs.Save();
		}
		/// <summary>
		/// 10 while skipping and 1 for every other speed, manual or auto.
		/// </summary>
		public float CurrentSpeedValue { 
			get {
				return CurrentSpeed==Speed.Skip?10.0f:1.0f; }
		}
		/// <summary>
		/// Falls from 400 at AutoLow to 100 at AutoHigh, so a faster auto speed gets a smaller
		/// value; Skip gives 50 and every manual speed gives 1.
		/// </summary>
		public float CurrentWaitValue { 
			get {
				switch(CurrentSpeed) {
				case Speed.AutoLow: return 400;
				case Speed.AutoNormal: return 200;
				case Speed.AutoHigh: return 100;
				case Speed.Skip: return 50;
				default: return 1;
				}
			}
		}
		public bool IsSkip() {
			return CurrentSpeed==Speed.Skip;
		}
		public bool IsAuto() {
			return CurrentSpeed==Speed.AutoLow
				||CurrentSpeed==Speed.AutoNormal
				||CurrentSpeed==Speed.AutoHigh;
		}
		/// <summary>
		/// The checks run in sequence, but each result is an Auto value that no later check
		/// matches, so at most one mapping applies. Auto and Skip stay as they are.
		/// </summary>
		public void ChangeManual2Auto() {
			if(CurrentSpeed==Speed.ManualLow) CurrentSpeed=Speed.AutoLow;
			if(CurrentSpeed==Speed.ManualNormal) CurrentSpeed=Speed.AutoNormal;
			if(CurrentSpeed==Speed.ManualHigh) CurrentSpeed=Speed.AutoHigh;
		}
		public void ChangeAuto2Manual() {
			if(CurrentSpeed==Speed.AutoLow) CurrentSpeed=Speed.ManualLow;
			if(CurrentSpeed==Speed.AutoNormal) CurrentSpeed=Speed.ManualNormal;
			if(CurrentSpeed==Speed.AutoHigh) CurrentSpeed=Speed.ManualHigh;
			// Skip falls back to ManualLow no matter which speed was in use before skipping.
			if(CurrentSpeed==Speed.Skip) CurrentSpeed=Speed.ManualLow;
		}
		/// <summary>
		/// Cycles AutoLow to AutoNormal to AutoHigh and back to AutoLow.
		/// </summary>
		public void ChangeNextAuto() {
			if(CurrentSpeed==Speed.AutoLow) {
				CurrentSpeed=Speed.AutoNormal;
			}else if(CurrentSpeed==Speed.AutoNormal) {
				CurrentSpeed=Speed.AutoHigh;
			}else if(CurrentSpeed==Speed.AutoHigh) {
				CurrentSpeed=Speed.AutoLow;
			}else {
				// Any manual speed or Skip enters the cycle at AutoLow.
				CurrentSpeed=Speed.AutoLow;
			}
		}
		/// <summary>
		/// Every field is a value type (an enum, a Color struct and a bool), so changing the copy
		/// leaves the original unchanged.
		/// </summary>
		public OptionMessage Clone() { return (OptionMessage)MemberwiseClone(); }
	}
	public class SelectMessage : IMessage {
		public int SelectedIndex;
	}
	public class HistoryMessage : IMessage {
	}
	public class ErrorMessage : IMessage {
		public bool IsFinishing; //アプリを終了するか
	}
	public class MenuMessage : IMessage {
		public bool IsShown;
	}
	public class FinishMessage : IMessage {
		/// <summary>
		/// Defaults to true, so a newly created message already asks to finish.
		/// </summary>
		public bool IsFinishing=true;
	}
	/// <summary>
	/// Receivers get the sending component and the message, and can test the message's runtime
	/// type.
	/// </summary>
	public delegate void ReceiveMessageHandler(UnityEngine.MonoBehaviour o,IMessage m);
	/// <summary>
	/// The order matters only as grouping: the manual values come first, then the auto values, then
	/// Skip.
	/// </summary>
	public enum Speed {
		ManualLow, ManualNormal, ManualHigh
		,AutoLow, AutoNormal, AutoHigh
		,Skip
	}
}
