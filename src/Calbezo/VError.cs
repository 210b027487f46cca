/*
 * Provides the table of user-facing error messages and the object handed to error listeners. Get
 * builds the table on first use and returns a copy of the entry for a code. The caller can then
 * attach one-shot retry and finish handlers and arguments to that copy without altering the table.
 * A listener later calls InvokeRetry or InvokeFinish to run whichever handler was attached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Calbezo;

namespace Calbezo
{
	public class VError
	{
		public const int UNKNOWN = 4000;
		public const int USER_PLAY_CHECK = 4001;
		public const int DOWNLOAD_STORY = 4002;
		public const int CONFIG_CLEAR = 4003;
		public const int CAN_NOT_WRITE = 4004;
		public const int NEXT_SCENARIO = 4100;
		
		public delegate void ReceiveErrorHandler(object sender, Item error);
		public delegate void RetryHandler(Item error);
		public delegate void FinishHandler(Item error);
		
		private static VError _Instance;
		
		private List<Item> _Errors = new List<Item>();
		
		private VError()
		{
			_Errors.Add(new Item(UNKNOWN, "Unknown error"));
			_Errors.Add(new Item(USER_PLAY_CHECK, "通信エラーです。再度接続します。", "Failed to read data. Trying to reconnect.", "CanNotCheckUserPlay"));
			_Errors.Add(new Item(DOWNLOAD_STORY, "通信エラーです。再度接続します。", "Failed to read data. Trying to reconnect.", "CanNotDownloadStory"));
			_Errors.Add(new Item(CONFIG_CLEAR, "タイトルへ戻ります", "Return to the main menu.", "InvalidConfig"));
			_Errors.Add(new Item(CAN_NOT_WRITE, "端末の空き容量が足りません。不要なデータを削除し、端末の空き領域を増やしてください。", "There isn’t enough free space on your device. Please delete unnecessary data.", "NotEnoughStorage"));
			_Errors.Add(new Item(NEXT_SCENARIO, "取得できないシナリオです", "This story is not currently available.", "InvalidScenario"));
		}
		
		public static Item Get(int code)
		{
			if(_Instance == null) {
				_Instance = new VError();
			}
			
			foreach(Item e in _Instance._Errors) {
				if(e.Code == code) return e.Clone();
			}
			
			// An unlisted code yields an empty item with Code -1 and no messages, not the UNKNOWN
			// entry.
			return new Item();
		}
		
		/// <summary>
		/// Flattens text for one report field: spaces are removed, '=' becomes ':', and commas,
		/// semicolons and newlines become '&amp;'. For example, "a = b, c" becomes "a:b&amp;c".
		/// </summary>
		public static string SafeConvert(string str)
		{
			Regex rg = new Regex("[ ]+");
			Regex rg2 = new Regex("[=]");
			Regex rg3 = new Regex("[,;\n]");
			str = rg.Replace(str, string.Empty);
			str = rg2.Replace(str, ":");
			return rg3.Replace(str, "&");
		}
		
		public class Item
		{
			public int Code = -1;
			public string ForJapanese;
			public string ForEnglish;
			public string ForSystem;
			public event RetryHandler OnRetry;
			public event FinishHandler OnFinish;
			public object Argument1;
			public object Argument2;
			
			public Item()
			{}
			
			public Item(int code, string forJapanese, string forEnglish, string forSystem)
			{
				Code = code;
				ForJapanese = forJapanese;
				ForEnglish = forEnglish;
				ForSystem = forSystem;
			}
			
			/// <summary>
			/// Uses one text for the Japanese, English and system messages.
			/// </summary>
			public Item(int code, string forUserAndSystem) : this(code, forUserAndSystem, forUserAndSystem, forUserAndSystem)
			{}
			
			public Item Clone()
			{
				return (Item)this.MemberwiseClone();
			}
			
			public bool IsEnableFinish()
			{
				return OnFinish != null;
			}
			
			public bool IsEnableRetry()
			{
				return OnRetry != null;
			}
			
			/// <summary>
			/// The handler is cleared after it runs, so it fires at most once per item.
			/// </summary>
			public void InvokeRetry()
			{
				if(OnRetry != null) {
					OnRetry.Invoke(this);
				}
				OnRetry = null;
			}
			
			public void InvokeFinish()
			{
				if(OnFinish != null) {
					OnFinish.Invoke(this);
				}
				OnFinish = null;
			}
		}
	}
}
