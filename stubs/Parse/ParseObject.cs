// Stand-in for the Parse Unity SDK, not the library itself: ParseObject rows kept in <GAME_DATA>/parse.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// One row of a class in the local store. Values read back from the store come in the shapes the
	/// store keeps (long, double, bool, string, DateTime, Dictionary, List); Get converts numbers.
	/// </summary>
	public class ParseObject
	{
		readonly string m_className;
		readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();
		string m_objectId;

		public ParseObject(string className)
		{
			m_className = className;
		}

		internal ParseObject(string className, string objectId, Dictionary<string, object> fields) : this(className)
		{
			m_objectId = objectId;
			m_fields = fields;
		}

		public object this[string key]
		{
			set { lock (m_fields) m_fields[key] = value; }
		}

		public ICollection<string> Keys
		{
			get { lock (m_fields) return new List<string>(m_fields.Keys); }
		}

		public bool ContainsKey(string key)
		{
			lock (m_fields) return m_fields.ContainsKey(key);
		}

		public void Remove(string key)
		{
			lock (m_fields) m_fields.Remove(key);
		}

		/// <summary>Throws KeyNotFoundException for a missing key, InvalidCastException for a value of another shape.</summary>
		public T Get<T>(string key)
		{
			object value;
			lock (m_fields) value = m_fields[key];
			return (T)ConvertTo(value, typeof(T));
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			lock (m_fields)
			{
				if (!m_fields.TryGetValue(key, out value))
				{
					result = default(T);
					return false;
				}
			}
			try
			{
				result = (T)ConvertTo(value, typeof(T));
				return true;
			}
			catch (InvalidCastException)
			{
				result = default(T);
				return false;
			}
		}

		/// <summary>
		/// The values are taken as they are at the call; the write happens on a worker thread. A new
		/// row gets its id here, so a second save before the first has finished updates the same row.
		/// </summary>
		public Task SaveAsync()
		{
			JsonObject row;
			lock (m_fields)
			{
				if (m_objectId == null)
				{
					m_objectId = Guid.NewGuid().ToString("N").Substring(0, 10);
				}
				row = ParseStore.ToRow(m_fields);
			}
			string objectId = m_objectId;
			return ParseStore.Request(() => ParseStore.Save(m_className, objectId, row));
		}

		/// <summary>Replaces the values with the stored row; faults when the row was never saved.</summary>
		public Task<ParseObject> FetchAsync()
		{
			string objectId = m_objectId;
			return ParseStore.Request(() =>
			{
				Dictionary<string, object> fields = objectId == null ? null : ParseStore.Load(m_className, objectId);
				if (fields == null)
				{
					throw new InvalidOperationException("ParseObject " + m_className + " has no stored row to fetch");
				}
				lock (m_fields)
				{
					m_fields.Clear();
					foreach (KeyValuePair<string, object> pair in fields)
					{
						m_fields[pair.Key] = pair.Value;
					}
				}
				return this;
			});
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			throw new InvalidCastException("Cannot read " + value.GetType().Name + " as " + type.Name);
		}
	}
}
