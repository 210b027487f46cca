/*
 * Keeps a process-wide log in two locked queues. Info holds the latest 32 entries and is emptied
 * each time it is read. Error keeps every entry, is not cleared on read, and copies each entry
 * into Info.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Calbezo
{
	public class VLog
	{
		private int LOG_LIMIT = 32;
		private Queue<string> _Infos = new Queue<string>();
		private Queue<string> _Errors = new Queue<string>();
		
		private VLog() {}
		private static VLog _Instance = null;

		public static VLog Singleton()
		{
			if(_Instance == null) {
				_Instance = new VLog();
			}
			return _Instance;
		}
		
		public string Info
		{
			get {
				lock(_Infos) {
					string all = string.Join("\n",  _Infos.ToArray());
					_Infos.Clear();
					return all;
				}
			}
			set {
				lock(_Infos) {
					_Infos.Enqueue(value + Environment.NewLine);
					while(_Infos.Count > LOG_LIMIT) _Infos.Dequeue();
				}
			}
		}
		
		public string Error
		{
			get {
				lock(_Errors) {
					string all = string.Join("\n",  _Errors.ToArray());
					return all;
				}
			}
			set {
				lock(_Errors) {
					_Errors.Enqueue(value + Environment.NewLine);
					Info = value;
				}
			}
		}
	}
}
