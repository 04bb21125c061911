// Stand-in for the SimpleJSON library (not the library itself), written from the game's calls.
// Parsing is handed on to Newtonsoft.Json.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode(JToken.Parse(aJSON));
		}
	}

	public class JSONNode
	{
		// Null for a key that is missing.
		readonly JToken token;

		public JSONNode(JToken token)
		{
			this.token = token;
		}

		public JSONNode this[string aKey]
		{
			get
			{
				JObject obj = token as JObject;
				return new JSONNode(obj == null ? null : obj[aKey]);
			}
		}

		// The text of a plain value; empty for objects, arrays and missing keys.
		public string Value
		{
			get
			{
				JValue value = token as JValue;
				return value == null ? string.Empty : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
			}
		}

		public bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v))
					return v;
				return !string.IsNullOrEmpty(Value);
			}
		}

		// A missing key reads as null.
		public static implicit operator string(JSONNode d)
		{
			return (d == null || d.token == null) ? null : d.Value;
		}
	}
}
