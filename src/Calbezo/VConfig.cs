/*
 * Holds the launch and per-scenario settings exchanged with the server and the story player, and
 * moves them through JSON. Parse and the two Factory methods fill fields from a JSON string or a
 * parsed dictionary, ToJson writes a subset back, and Merge overlays one config on another. In all
 * of these, string fields are replaced only by non-empty values, while the four flags are always
 * overwritten. This lets partial updates build up on a long-lived instance. The validity checks
 * then decide whether enough scenario ids are present to play or to move on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Calbezo;

namespace Calbezo
{
	public class VConfig
	{
		public const string PLAY_CHECK_CGI = "cgi-bin/appli/appli_user_play_check.cgi";
		public const string FOLLOW_SCENARIO_CGI = "cgi-bin/appli/appli_get_follow_scenario.cgi";
		public const string REPORT_ERROR_CGI = "cgi-bin/appli/appli_send_error.cgi";
		
		/// <summary>
		/// Formatted with story type then scenario id, so type "2" and id "105" give
		/// "script/2/105.dat", which callers append straight to BaseUrl.
		/// </summary>
		public const string STORY_CGI = "script/{0}/{1}.dat";
		
		/// <summary>
		/// Key names shared by the launch JSON, ToJson output and request parameters. TEMP_DIR,
		/// DOMAIN_PARAM and the name keys are read by Parse but never written by ToJson.
		/// </summary>
		public const string TEMP_DIR = "temp_dir";
		public const string DOMAIN_PARAM = "domain";
		public const string DLAP_UID_PARAM = "dlap_uid";
		public const string DISPLAY_FIT_PARAM = "display_fit";
		public const string GSTORY_TYPE_PARAM = "gstory_type_id";
		public const string SCENARIO_PARAM = "scenario_id";
		public const string CHOICE_PARAM = "choice_answer";
		public const string NEXT_SCENARIO_PARAM = "next_scenario_id";
		public const string FOLLOWING_NEXT_SCENARIO_PARAM = "following_next_scenario_id";
		public const string NEXT_SEASON_PARAM = "next_season_id";
		public const string NEXT_GENRE_PARAM = "next_genre_id";
		public const string NEXT_GSTORY_TYPE_PARAM = "next_gstory_type_id";
		public const string NEXT_FREE_PLAY_PARAM = "next_free_play_flag";
		public const string CLEAR_PARAM = "clear_flag";
		public const string FREE_PLAY_END_PARAM = "free_play_end_flag"; 
		public const string SCENARIO_PLAY_END_PARAM = "scenario_play_end_flag";
		public const string RETURN_VIEW_PARAM = "return_view_id";
		public const string FIRST_NAME_PARAM = "first_name";
		public const string LAST_NAME_PARAM = "last_name";
		public const string ERROR_PARAM = "error_code";
		public const string ERROR_REPORT_PARAM = "error_report";
		
		/// <summary>
		/// Width and Height are not set by Parse, Merge or ClearScenario; only ToString reads them.
		/// </summary>
		public int Width;
		public int Height;
		
		public string TempDir;
		public string BaseUrl;
		public string DlapUid;
		public DisplayFitCode DisplayFit;
		public string GstoryTypeId;
		public string ScenarioId;
		/// <summary>
		/// GotoScenarioId is cleared by ClearScenario and shown by ToString, but it is not read
		/// from JSON or carried over by Merge.
		/// </summary>
		public string GotoScenarioId;
		
		public string NextScenarioId;
		public string NextSeasonId;
		public string NextGenreId;
		public string NextGstoryTypeId;
		public bool IsNextFreePlay;
		public bool IsClear;
		public bool IsFreePlayEnd;
		public bool IsPlayEnd;
		
		public string ReturnViewId;
		public string Error;
		
		/// <summary>
		/// Static, so it is shared by every instance and is not set by Parse.
		/// </summary>
		public static string SuperUser = null;
		public string UserFirstName;
		public string UserLastName;
		
		
		public VConfig()
		{}
		
		/// <summary>
		/// Shallow copy. Every instance field is a string, bool, int or enum, so changing the
		/// copy's fields does not affect this instance.
		/// </summary>
		public VConfig Clone()
		{
			return (VConfig)this.MemberwiseClone();
		}
		
		public override string ToString ()
		{
			return "base_url=" + BaseUrl + ", temp_dir=" + TempDir 
			                     + "\n\twidth=" + Width + ", height=" + Height + ", fit=" + DisplayFit
			                     + "\n\tdlap=" + DlapUid 
			                     + ", type=" + GstoryTypeId + ", scenario=" + ScenarioId + ", next_scenario=" + NextScenarioId + ", goto_scenario=" + GotoScenarioId
			                     + "\n\tclear=" + IsClear + ", free_play_end=" + IsFreePlayEnd + ", play_end=" + IsPlayEnd + ""
			                     + "\n\treturn_view=" + ReturnViewId;
		}
		
		/// <summary>
		/// Resets only the per-scenario fields. Connection settings, user names and the next
		/// season, genre and type ids are kept. Error becomes "0" rather than null, so ToJson still
		/// emits error_code afterwards.
		/// </summary>
		public void ClearScenario()
		{
			GstoryTypeId = null;
			ScenarioId = null;
			NextScenarioId = null;
			GotoScenarioId = null;
			ReturnViewId = null;
			
			Error = "0";
			IsNextFreePlay = false;
			IsClear = false;
			IsFreePlayEnd = false;
			IsPlayEnd = false;
		}
		
		/// <summary>
		/// String fields are left out when null or empty, while the four flags are always written
		/// as "1" or "0". For example, with only ScenarioId "7" set and IsClear true, the output
		/// holds scenario_id "7", clear_flag "1", the other three flags as "0", and no error_code.
		/// </summary>
		public string ToJson()
		{
			var dic = new Dictionary<string, object>();
			
			AssingToDictionary(dic, DLAP_UID_PARAM, DlapUid);
			AssingToDictionary(dic, GSTORY_TYPE_PARAM, GstoryTypeId);
			AssingToDictionary(dic, SCENARIO_PARAM, ScenarioId);
			AssingToDictionary(dic, NEXT_SCENARIO_PARAM, NextScenarioId);
			AssingToDictionary(dic, NEXT_SEASON_PARAM, NextSeasonId);
			AssingToDictionary(dic, NEXT_GENRE_PARAM, NextGenreId);
			AssingToDictionary(dic, NEXT_GSTORY_TYPE_PARAM, NextGstoryTypeId);
			
			AssingToDictionary(dic, NEXT_FREE_PLAY_PARAM, IsNextFreePlay);
			AssingToDictionary(dic, CLEAR_PARAM, IsClear);
			AssingToDictionary(dic, FREE_PLAY_END_PARAM, IsFreePlayEnd);
			AssingToDictionary(dic, SCENARIO_PLAY_END_PARAM, IsPlayEnd);
			
			AssingToDictionary(dic, RETURN_VIEW_PARAM, ReturnViewId);
			AssingToDictionary(dic, ERROR_PARAM, Error);
			
			return MiniJson.Serialize(dic);
		}
		
		/// <summary>
		/// A result that is not a dictionary becomes null, which the dictionary overload ignores.
		/// </summary>
		public void Parse(string jsonstr)
		{
			Parse(MiniJson.Deserialize(jsonstr) as Dictionary<string, object>);
		}
		
		public static VConfig Factory(string jsonstr)
		{
			VConfig config = new VConfig();
			
			config.Parse(jsonstr);
			
			return config;
		}
		
		/// <summary>
		/// Keys that are missing or hold null leave the current field as it is.
		/// </summary>
		public void Parse(Dictionary<string, object> dic)
		{
			if(dic == null) return;
			
			AssignFromDictionary(dic, TEMP_DIR, ref TempDir);
			AssignFromDictionary(dic, DOMAIN_PARAM, ref BaseUrl);
			AssignFromDictionary(dic, DLAP_UID_PARAM, ref DlapUid);
			AssignFromDictionary(dic, GSTORY_TYPE_PARAM, ref GstoryTypeId);
			AssignFromDictionary(dic, SCENARIO_PARAM, ref ScenarioId);
			
			// The fit value must equal an enum name in lower case. For example, "width_height"
			// selects WIDTH_HEIGHT, while an unmatched or upper-case value leaves DisplayFit
			// unchanged.
			string fit = null;
			AssignFromDictionary(dic, DISPLAY_FIT_PARAM, ref fit);
			if(!string.IsNullOrEmpty(fit)) {
				foreach( DisplayFitCode code in Enum.GetValues( typeof(DisplayFitCode) ) )
				{   
					if (fit == code.ToString().ToLower()) {
						DisplayFit = code;
					}
				}
			}
			
			AssignFromDictionary(dic, NEXT_SCENARIO_PARAM, ref NextScenarioId);
			AssignFromDictionary(dic, NEXT_SEASON_PARAM, ref NextSeasonId);
			AssignFromDictionary(dic, NEXT_GENRE_PARAM, ref NextGenreId);
			AssignFromDictionary(dic, NEXT_GSTORY_TYPE_PARAM, ref NextGstoryTypeId);
			
			// A flag key that is present always overwrites the field. Only text that parses to the
			// integer 1 gives true, so "1" is true while "true" or "2" give false.
			AssignFromDictionary(dic, NEXT_FREE_PLAY_PARAM, ref IsNextFreePlay);
			AssignFromDictionary(dic, CLEAR_PARAM, ref IsClear);
			AssignFromDictionary(dic, FREE_PLAY_END_PARAM, ref IsFreePlayEnd);
			AssignFromDictionary(dic, SCENARIO_PLAY_END_PARAM, ref IsPlayEnd);
			
			AssignFromDictionary(dic, RETURN_VIEW_PARAM, ref ReturnViewId);
			
			AssignFromDictionary(dic, FIRST_NAME_PARAM, ref UserFirstName);
			AssignFromDictionary(dic, LAST_NAME_PARAM, ref UserLastName);
		}

		public static VConfig Factory(Dictionary<string, object> dic)
		{
			VConfig config = new VConfig();
			
			config.Parse(dic);
			
			return config;
		}
		
		/// <summary>
		/// Copies non-empty strings, and a DisplayFit other than NONE, so blank fields in c never
		/// erase existing values. The four flags are copied unconditionally, including false.
		/// Width, Height, GotoScenarioId and Error are not merged.
		/// </summary>
		public void Merge(VConfig c)
		{
			if(c == null) return;
			
			if (!string.IsNullOrEmpty(c.TempDir)) {
                TempDir = c.TempDir;
			}
			if (!string.IsNullOrEmpty(c.BaseUrl)) {
                BaseUrl = c.BaseUrl;
			}
			if (!string.IsNullOrEmpty(c.DlapUid)) {
                DlapUid = c.DlapUid;
			}
			if (!string.IsNullOrEmpty(c.GstoryTypeId)) {
                GstoryTypeId = c.GstoryTypeId;
			}
			if (!string.IsNullOrEmpty(c.ScenarioId)) {
                ScenarioId = c.ScenarioId;
			}
			if (c.DisplayFit != DisplayFitCode.NONE) {
                DisplayFit = c.DisplayFit;
			}
			if (!string.IsNullOrEmpty(c.NextScenarioId)) {
                NextScenarioId = c.NextScenarioId;
			}
			if (!string.IsNullOrEmpty(c.NextSeasonId)) {
                NextSeasonId = c.NextSeasonId;
			}
			if (!string.IsNullOrEmpty(c.NextGenreId)) {
                NextGenreId = c.NextGenreId;
			}
			if (!string.IsNullOrEmpty(c.NextGstoryTypeId)) {
                NextGstoryTypeId = c.NextGstoryTypeId;
			}
			IsNextFreePlay = c.IsNextFreePlay;
			IsClear = c.IsClear;
			IsFreePlayEnd = c.IsFreePlayEnd;
			IsPlayEnd = c.IsPlayEnd;
			if (!string.IsNullOrEmpty(c.ReturnViewId)) {
                ReturnViewId = c.ReturnViewId;
			}
			if (!string.IsNullOrEmpty(c.UserFirstName)) {
                UserFirstName = c.UserFirstName;
			}
			if (!string.IsNullOrEmpty(c.UserLastName)) {
                UserLastName = c.UserLastName;
			}
		}
		
		private void AssingToDictionary(Dictionary<string, object> d, string key, string value)
		{
			if(string.IsNullOrEmpty(value)) return;
			d.Add(key, value);
		}
		
		private void AssingToDictionary(Dictionary<string, object> d, string key, bool value)
		{
			d.Add(key, value? "1": "0");
		}
		
		/// <summary>
		/// Stores the value's string form only if it is non-empty, so an empty JSON value cannot
		/// clear a field.
		/// </summary>
		private void AssignFromDictionary(Dictionary<string, object> d, string key, ref string value)
		{
			if(!d.ContainsKey(key) || d[key] == null) return;
			string tmp = d[key].ToString();
			if(tmp.Length > 0) {
				value = tmp;
			}
		}
		
		private void AssignFromDictionary(Dictionary<string, object> d, string key, ref bool value)
		{
			if(!d.ContainsKey(key) || d[key] == null) return;
			string tmpstr = d[key].ToString();
			int tmpint;
			if(int.TryParse(tmpstr, out tmpint) && tmpint == 1) {
				value = true;
			} else {
				value = false;
			}
		}
		
		public bool IsParametersValid()
		{
			return !string.IsNullOrEmpty(GstoryTypeId) && !string.IsNullOrEmpty(ScenarioId);
		}
		
		/// <summary>
		/// A config that is about to finish needs no next ids; otherwise both the next type and the
		/// next scenario id are required. CheckNextStory retries its request while this returns
		/// false.
		/// </summary>
		public bool IsNextParametersValid()
		{
			if(IsGoingToFinish()) {
				return true;
			}
			return !string.IsNullOrEmpty(NextGstoryTypeId) && !string.IsNullOrEmpty(NextScenarioId);
		}
		
		public bool IsGoingToFinish()
		{
			return IsClear || IsPlayEnd;
		}
		
		/// <summary>
		/// A null BaseUrl counts as not debug; otherwise either host substring matches.
		/// </summary>
		public bool IsDebug()
		{
			if(BaseUrl == null) return false; 
			return BaseUrl.IndexOf("testserver.example") != -1 || BaseUrl.IndexOf("staging.example") != -1;
		}
		
		/// <summary>
		/// NONE is the default value, and Merge treats it as not set.
		/// </summary>
		public enum DisplayFitCode {
			NONE,
			WIDTH,
			HEIGHT,
			WIDTH_HEIGHT
		}
	}
}
