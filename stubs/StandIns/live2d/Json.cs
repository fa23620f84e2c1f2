/*
 * Stand-in for the Live2D SDK's small JSON reader (live2d.Json and its Value), which the game uses
 * on a model's settings files. Parsing hands on to Newtonsoft.Json; a Value reads one node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace live2d
{
	public class Json
	{
		public static Value parseFromString(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return new Value(JToken.ReadFrom(reader));
		}

		public static Value parseFromString(byte[] json)
		{
			return parseFromString(new UTF8Encoding(false).GetString(json).TrimStart('\uFEFF'));
		}
	}

	/// <summary>One node of a parsed document: an object, an array or a plain value.</summary>
	public class Value
	{
		readonly JToken _token;

		internal Value(JToken token) { _token = token; }

		/// <summary>The member of an object with that key; null when there is none.</summary>
		public Value get(string key)
		{
			var obj = _token as JObject;
			JToken member;
			return obj != null && obj.TryGetValue(key, out member) ? new Value(member) : null;
		}

		/// <summary>The element of an array at that index; null when there is none.</summary>
		public Value get(int index)
		{
			var array = _token as JArray;
			return array != null && index >= 0 && index < array.Count ? new Value(array[index]) : null;
		}

		public string toString()
		{
			var value = _token as JValue;
			if (value == null) return _token.ToString(Formatting.None);
			if (value.Value is bool) return (bool)value.Value ? "true" : "false";
			return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
		}

		public float toFloat()
		{
			return Convert.ToSingle(((JValue)_token).Value, CultureInfo.InvariantCulture);
		}

		/// <summary>The elements of an array, or defaultValue when this is no array.</summary>
		public List<Value> getVector(List<Value> defaultValue)
		{
			var array = _token as JArray;
			if (array == null) return defaultValue;
			var list = new List<Value>();
			foreach (var item in array) list.Add(new Value(item));
			return list;
		}

		/// <summary>The members of an object, or defaultValue when this is no object.</summary>
		public Dictionary<string, Value> getMap(Dictionary<string, Value> defaultValue)
		{
			var obj = _token as JObject;
			if (obj == null) return defaultValue;
			var map = new Dictionary<string, Value>();
			foreach (var property in obj.Properties()) map[property.Name] = new Value(property.Value);
			return map;
		}

		public ICollection<string> keySet()
		{
			return getMap(new Dictionary<string, Value>()).Keys;
		}
	}
}
