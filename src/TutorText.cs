/*
 * Keeps tutorial strings keyed by TutorTextType and converts them to and from a string-keyed
 * dictionary whose keys are the enum names. ToDict and InitFromDict carry the texts through that
 * dictionary form. GetText and GetTextOrDefault read with an empty-string fallback instead of
 * failing on a missing key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorText
{
	private IDictionary<TutorTextType, string> m_textDict;

	public TutorText ()
	{
		m_textDict = new Dictionary<TutorTextType, string> ();	
	}

	public IDictionary<string, object> ToDict ()
	{
		// An empty map gives null, the same result as a map whose texts are all null or empty.
		if (m_textDict.Count == 0) {
			return null;
		}
	
		IDictionary<string, object> dict = new Dictionary<string, object> ();
		bool filled = false;
	
		foreach (TutorTextType textType in m_textDict.Keys) {
			if (m_textDict [textType] != null && m_textDict [textType] != string.Empty) {
				dict [textType.ToString ()] = m_textDict [textType];
				filled = true;
			}
		}
	
		// Null instead of an empty dictionary, so callers can tell that no usable text exists.
		return filled ? dict : null;
	}

	public void InitFromDict (IDictionary<string, object> d)
	{
		// Cleared before the null check, so passing null empties the texts.
		m_textDict.Clear ();

		if (null == d) {
			return;
		}

		foreach (string key in d.Keys) {
			// Each value is stored through ToString; the key string is converted back to the enum
			// with Helper.ToEnum.
			m_textDict [Helper.ToEnum<TutorTextType> (key)] = d [key].ToString ();
		}
	}

	public string GetText (TutorTextType textType)
	{
		return m_textDict.ContainsKey (textType) ? m_textDict [textType] : string.Empty;
	}

	public string GetTextOrDefault (TutorTextType textType, TutorTextType defaultTextType)
	{
		string result = GetText (textType);
		// Falls back when the first type is missing or stored with an empty string.
		if (result.Length == 0) {
			result = GetText (defaultTextType);
		}
		return result;
	}

	public bool Has (TutorTextType textType)
	{
		return m_textDict.ContainsKey (textType);
	}

	public ICollection<TutorTextType> Keys {
		get { return m_textDict.Keys; }
	}

	public void SetText (TutorTextType textType, string text)
	{
		m_textDict [textType] = text;
		// A null text removes the entry, so Has then reports false for that type.
		if (text == null) {
			m_textDict.Remove (textType);
		}
	}
	
	public void Clear ()
	{
		m_textDict.Clear ();
	}
}
