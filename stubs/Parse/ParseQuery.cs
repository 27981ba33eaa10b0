// Stand-in for the Parse Unity SDK, not the library itself: queries run over the rows in <GAME_DATA>/parse.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// Conditions, order and limit on one class. The query runs on a worker thread when a Find call
	/// is made, over the rows stored at that moment.
	/// </summary>
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string m_className;
		readonly List<Func<Dictionary<string, object>, bool>> m_conditions = new List<Func<Dictionary<string, object>, bool>>();
		string m_orderByDescending;
		int m_limit = -1;

		internal ParseQuery(string className)
		{
			m_className = className;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			object wanted = ParseStore.Normalize(value);
			m_conditions.Add(row => row.ContainsKey(key) && Equals(row[key], wanted));
			return this;
		}

		public ParseQuery<T> WhereContainedIn(string key, IEnumerable<object> values)
		{
			List<object> wanted = values.Select(ParseStore.Normalize).ToList();
			m_conditions.Add(row => row.ContainsKey(key) && wanted.Contains(row[key]));
			return this;
		}

		public ParseQuery<T> WhereExists(string key)
		{
			m_conditions.Add(row => row.ContainsKey(key) && row[key] != null);
			return this;
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			m_orderByDescending = key;
			return this;
		}

		public ParseQuery<T> Limit(int count)
		{
			m_limit = count;
			return this;
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseStore.Request(() => Run(m_limit));
		}

		/// <summary>Answers null when no row matches.</summary>
		public Task<T> FirstOrDefaultAsync()
		{
			return ParseStore.Request(() => Run(1).FirstOrDefault());
		}

		IEnumerable<T> Run(int limit)
		{
			IEnumerable<KeyValuePair<string, Dictionary<string, object>>> rows = ParseStore.Rows(m_className)
				.Where(row => m_conditions.All(condition => condition(row.Value)));
			if (m_orderByDescending != null)
			{
				// Rows without the key come last.
				rows = rows.OrderByDescending(row => row.Value.ContainsKey(m_orderByDescending) ? row.Value[m_orderByDescending] : null, ParseStore.valueComparer);
			}
			if (limit >= 0)
			{
				rows = rows.Take(limit);
			}
			return rows.Select(row => (T)new ParseObject(m_className, row.Key, row.Value)).ToList();
		}
	}
}
