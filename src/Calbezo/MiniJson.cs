using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Calbezo
{
	/// <summary>
	/// Converts between JSON text and plain objects: Dictionary&lt;string, object&gt;,
	/// List&lt;object&gt;, string, long, double, bool and null. System.Text.Json does the work.
	/// </summary>
	public static class MiniJson
	{
		/// <summary>
		/// An integer becomes a long and any other number a double. Returns null when the text is
		/// not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if(json == null) return null;
			try {
				using(JsonDocument doc = JsonDocument.Parse(json)) {
					return ToObject(doc.RootElement);
				}
			} catch(JsonException) {
				return null;
			}
		}
		
		/// <summary>
		/// Writes dictionaries, lists, strings, numbers, bools and null.
		/// </summary>
		public static string Serialize(object obj)
		{
			using(MemoryStream stream = new MemoryStream()) {
				using(Utf8JsonWriter writer = new Utf8JsonWriter(stream)) {
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
		
		private static object ToObject(JsonElement e)
		{
			switch(e.ValueKind) {
			case JsonValueKind.Object:
				var dic = new Dictionary<string, object>();
				foreach(JsonProperty p in e.EnumerateObject()) {
					dic[p.Name] = ToObject(p.Value);
				}
				return dic;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach(JsonElement item in e.EnumerateArray()) {
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if(e.TryGetInt64(out l)) {
					return l;
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
		
		private static void Write(Utf8JsonWriter writer, object obj)
		{
			if(obj == null) {
				writer.WriteNullValue();
			} else if(obj is string) {
				writer.WriteStringValue((string)obj);
			} else if(obj is bool) {
				writer.WriteBooleanValue((bool)obj);
			} else if(obj is IDictionary) {
				writer.WriteStartObject();
				foreach(DictionaryEntry entry in (IDictionary)obj) {
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			} else if(obj is IList) {
				writer.WriteStartArray();
				foreach(object item in (IList)obj) {
					Write(writer, item);
				}
				writer.WriteEndArray();
			} else if(obj is double || obj is float || obj is decimal) {
				writer.WriteNumberValue(Convert.ToDouble(obj));
			} else {
				writer.WriteNumberValue(Convert.ToInt64(obj));
			}
		}
	}
}
