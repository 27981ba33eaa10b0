/*
 * Builds a record from one text entry of key, name and description separated by "===", trimming
 * each part; a null entry gives three empty strings.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class Stock {
	const string DELIMETER = "===";

	private string m_key;
	private string m_name;
	private string m_desc;

	public Stock(string s) {
		Parse(s);
	}

	public string key { get { return m_key; }}
	public string name { get { return m_name; }}
	public string desc { get { return m_desc; }}

	private void Parse(string s) {
		if (s == null) {
			m_key = string.Empty;
			m_name = string.Empty;
			m_desc = string.Empty;
		}
		else {
			Regex regex = new Regex(DELIMETER);
			// "a===b===c===d" splits into four parts, so the text after a third delimiter is
			// ignored; with fewer than two delimiters, indexing items[1] or items[2] throws.
			string[] items = regex.Split(s);
			m_key = items[0].Trim();
			m_name = items[1].Trim();
			m_desc = items[2].Trim();
		}
	}
}
