// Stand-in for the Parse Unity SDK, not the library itself: the local store behind it, <GAME_DATA>/parse.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// The file holds one array of rows per class name: {"GameData":[{"objectId":"..","lvl":3,..}],..}.
	/// Numbers are kept as JSON numbers (read back as long or double), a DateTime as
	/// {"__type":"Date","iso":"yyyy-MM-ddTHH:mm:ss.fffZ"} (read back as UTC), dictionaries and lists as
	/// JSON objects and arrays. Every call reads the file again, so what one run saves the next finds.
	/// </summary>
	internal static class ParseStore
	{
		const string OBJECT_ID = "objectId";
		const string FILE_NAME = "parse.json";
		static readonly object s_lock = new object();
		static readonly JsonSerializerOptions s_writeOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		internal static readonly IComparer<object> valueComparer = Comparer<object>.Create(CompareValues);

		/// <summary>
		/// Runs a request on a worker thread and returns its task once it has finished there, so what it
		/// answers does not depend on how fast the frames run. A continuation the game attaches in a frame
		/// runs when that frame is over (UnityEngine.MainThread); one attached elsewhere, on a worker thread.
		/// </summary>
		internal static Task Request(Action work)
		{
			return Finished(Task.Run(work));
		}

		internal static Task<T> Request<T>(Func<T> work)
		{
			return Finished(Task.Run(work));
		}

		static T Finished<T>(T task) where T : Task
		{
			((IAsyncResult)task).AsyncWaitHandle.WaitOne();
			return task;
		}

		internal static JsonObject ToRow(IDictionary<string, object> fields)
		{
			JsonObject row = new JsonObject();
			foreach (KeyValuePair<string, object> pair in fields)
			{
				row[pair.Key] = ToNode(pair.Value);
			}
			return row;
		}

		internal static void Save(string className, string objectId, JsonObject row)
		{
			lock (s_lock)
			{
				JsonObject root = ReadRoot();
				JsonArray rows = root[className] as JsonArray;
				if (rows == null)
				{
					rows = new JsonArray();
					root[className] = rows;
				}
				row[OBJECT_ID] = objectId;
				int index = IndexOf(rows, objectId);
				if (index >= 0)
				{
					rows[index] = row;
				}
				else
				{
					rows.Add(row);
				}
				string path = FilePath();
				File.WriteAllText(path + ".tmp", root.ToJsonString(s_writeOptions));
				File.Move(path + ".tmp", path, true);
			}
		}

		internal static Dictionary<string, object> Load(string className, string objectId)
		{
			foreach (KeyValuePair<string, Dictionary<string, object>> row in Rows(className))
			{
				if (row.Key == objectId)
				{
					return row.Value;
				}
			}
			return null;
		}

		/// <summary>The rows of a class in stored order, as objectId and values.</summary>
		internal static List<KeyValuePair<string, Dictionary<string, object>>> Rows(string className)
		{
			List<KeyValuePair<string, Dictionary<string, object>>> result = new List<KeyValuePair<string, Dictionary<string, object>>>();
			lock (s_lock)
			{
				JsonArray rows = ReadRoot()[className] as JsonArray;
				if (rows != null)
				{
					foreach (JsonNode row in rows)
					{
						Dictionary<string, object> fields = (Dictionary<string, object>)FromNode(row);
						string objectId = (string)fields[OBJECT_ID];
						fields.Remove(OBJECT_ID);
						result.Add(new KeyValuePair<string, Dictionary<string, object>>(objectId, fields));
					}
				}
			}
			return result;
		}

		/// <summary>A value in the shape it has when read back from the store, so query values compare with stored ones.</summary>
		internal static object Normalize(object value)
		{
			return FromNode(ToNode(value));
		}

		static string FilePath()
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, FILE_NAME);
		}

		static JsonObject ReadRoot()
		{
			string path = FilePath();
			return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
		}

		static int IndexOf(JsonArray rows, string objectId)
		{
			for (int i = 0; i < rows.Count; i++)
			{
				if ((string)rows[i][OBJECT_ID] == objectId)
				{
					return i;
				}
			}
			return -1;
		}

		static JsonNode ToNode(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is DateTime)
			{
				string iso = ((DateTime)value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
				return new JsonObject { ["__type"] = "Date", ["iso"] = iso };
			}
			IDictionary dict = value as IDictionary;
			if (dict != null)
			{
				JsonObject obj = new JsonObject();
				foreach (DictionaryEntry entry in dict)
				{
					obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToNode(entry.Value);
				}
				return obj;
			}
			if (value is IEnumerable && !(value is string))
			{
				JsonArray array = new JsonArray();
				foreach (object item in (IEnumerable)value)
				{
					array.Add(ToNode(item));
				}
				return array;
			}
			switch (Type.GetTypeCode(value.GetType()))
			{
			case TypeCode.Boolean:
				return JsonValue.Create((bool)value);
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
				return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			case TypeCode.Single:
			case TypeCode.Double:
			case TypeCode.Decimal:
				return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			default:
				return JsonValue.Create(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		static object FromNode(JsonNode node)
		{
			JsonObject obj = node as JsonObject;
			if (obj != null)
			{
				if (obj.Count == 2 && (string)obj["__type"] == "Date")
				{
					return DateTime.Parse((string)obj["iso"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				}
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JsonNode> pair in obj)
				{
					dict[pair.Key] = FromNode(pair.Value);
				}
				return dict;
			}
			JsonArray array = node as JsonArray;
			if (array != null)
			{
				List<object> list = new List<object>();
				foreach (JsonNode item in array)
				{
					list.Add(FromNode(item));
				}
				return list;
			}
			if (node == null)
			{
				return null;
			}
			JsonValue value = node.AsValue();
			switch (value.GetValueKind())
			{
			case JsonValueKind.String:
				return value.GetValue<string>();
			case JsonValueKind.Number:
				long integer;
				return value.TryGetValue(out integer) ? (object)integer : value.GetValue<double>();
			case JsonValueKind.True:
			case JsonValueKind.False:
				return value.GetValue<bool>();
			default:
				return null;
			}
		}

		/// <summary>Null first, then numbers by value, then other values of one type by their own order.</summary>
		static int CompareValues(object a, object b)
		{
			if (a == null || b == null)
			{
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			}
			if ((a is long || a is double) && (b is long || b is double))
			{
				return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			}
			if (a is string && b is string)
			{
				return string.CompareOrdinal((string)a, (string)b);
			}
			if (a.GetType() == b.GetType() && a is IComparable)
			{
				return ((IComparable)a).CompareTo(b);
			}
			return string.CompareOrdinal(a.GetType().Name, b.GetType().Name);
		}
	}
}
