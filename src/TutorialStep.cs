/*
 * Wraps one tutorial step's raw JSON dictionary and exposes parsed fields: inventory,
 * inventoryToAdd, gameInfoElement, figureKey and texts. The dictionary is the stored form.
 * ParseData copies its short keys into the public fields, so it must run after dict is replaced;
 * Tutorial does this when a step becomes current. FromString and GetString convert the dictionary
 * to and from JSON with MiniJSON, logging errors rather than throwing them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialStep
{
	public InventoryType? inventory;
	/// <summary>
	/// Defaults to 1 and ParseData never sets it below 1.
	/// </summary>
	public int inventoryToAdd = 1;
	public string figureKey;
	public GameInfoElement gameInfoElement;

	private TutorText m_tutorText = new TutorText();
	private IDictionary<string, object> m_dict;
	
	public TutorialStep ()
	{
		ParseData ();
	}
	
	public TutorText tutorText {
		get {
			return m_tutorText;
		}
	}
	
	public IDictionary<string, object> dict {
		get {
			return m_dict;
		}
		set {
			m_dict = value;
		}
	}

	public void Clear ()
	{
		m_dict = null;
		ParseData ();
	}
	
	public bool isEmpty {
		get {
			// Empty means no dictionary; a dictionary with no keys still counts as non-empty.
			return m_dict == null;
		}
	}
	
	public void FromString (string s)
	{
		// Clear runs ParseData on a null dictionary, so fields are reset to defaults and are not
		// parsed from the new JSON here.
		Clear ();
		if (s == null || s == string.Empty) {
			return;
		}
	
		try {
			// JSON that is not an object leaves the dictionary null, so the step stays empty.
			m_dict = MiniJSON.Json.Deserialize (s) as IDictionary<string, object>;
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}

	public string GetString ()
	{
		string s = null;

		if (m_dict != null) {
			try {
				s = MiniJSON.Json.Serialize (m_dict);
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
		}

		return s;
	}

	public void ParseData ()
	{
		// An empty step gets defaults and no text.
		if (m_dict == null) {
			m_tutorText.Clear ();
			inventory = null;
			inventoryToAdd = 1;
			figureKey = null;
			gameInfoElement = GameInfoElement.NoInfo;
			return ;
		}

		try {
			m_tutorText.Clear ();
			
			if (m_dict.ContainsKey ("inv")) {
				inventory = Helper.ToEnum<InventoryType> (m_dict ["inv"].ToString ());
			} else {
				inventory = null;
			}
			
			if (m_dict.ContainsKey ("invc")) {
				// Values below 1 are raised to 1, e.g. "invc" 0 or -3 gives 1.
				inventoryToAdd = Mathf.Max (1, Helper.ToInt (m_dict ["invc"]));
			} else {
				inventoryToAdd = 1;
			}
			
			if (m_dict.ContainsKey ("inf")) {
				gameInfoElement = Helper.ToEnum<GameInfoElement> (m_dict ["inf"].ToString ());
			} else {
				gameInfoElement = GameInfoElement.NoInfo;
			}
			
			// A plain "t" string fills only the Step text and takes precedence over a "tt"
			// dictionary of texts keyed by type name.
			if (m_dict.ContainsKey ("t")) {
				m_tutorText.SetText (TutorTextType.Step, m_dict ["t"].ToString());
			} else if (m_dict.ContainsKey ("tt")) {
				m_tutorText.InitFromDict (m_dict ["tt"] as IDictionary<string, object>);
			}
				
			if (m_dict.ContainsKey ("fkey")) {
				figureKey = m_dict ["fkey"].ToString ();
			} else {
				figureKey = null;
			}
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}
}
