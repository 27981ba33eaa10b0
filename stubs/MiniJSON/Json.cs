// Stand-in for MiniJSON, not the library itself: the same shapes, with System.Text.Json doing the reading and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	/// <summary>
	/// JSON objects come back as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, whole
	/// numbers as long, other numbers as double, and true/false, strings and null as such.
	/// </summary>
	public static class Json
	{
		static readonly JsonWriterOptions s_writerOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>Null for null or text that is not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return FromElement(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>Dictionaries and lists (any IDictionary / IEnumerable) nest; any other value is written as its text.</summary>
		public static string Serialize(object obj)
		{
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, s_writerOptions))
				{
					Write(writer, obj);
				}
				return System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dict[property.Name] = FromElement(property.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(FromElement(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long integer;
				return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			IDictionary dict = value as IDictionary;
			if (dict != null)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
				return;
			}
			// Any IEnumerable that is not a string becomes an array in this stub, unlike MiniJSON,
			// which does this only for an IList and writes other objects as the string of their
			// ToString().
			if (value is IEnumerable && !(value is string))
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
				return;
			}
			switch (Type.GetTypeCode(value.GetType()))
			{
			case TypeCode.Boolean:
				writer.WriteBooleanValue((bool)value);
				break;
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				break;
			case TypeCode.UInt64:
				writer.WriteNumberValue((ulong)value);
				break;
			case TypeCode.Single:
				writer.WriteNumberValue((float)value);
				break;
			case TypeCode.Double:
				writer.WriteNumberValue((double)value);
				break;
			case TypeCode.Decimal:
				writer.WriteNumberValue((decimal)value);
				break;
			default:
				writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
				break;
			}
		}
	}
}
