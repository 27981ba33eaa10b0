/*
 * Holds an ordered list of TutorialStep objects and a current-step pointer used to move through
 * them. The steps are loaded from and saved to a BoardDataFile as JSON of the form {"s": [step
 * dictionaries]}. The constructor loads through Init. The navigation methods move the pointer by
 * index and make the new current step re-parse its dictionary into fields. Save serializes the
 * steps and skips writing when the JSON equals the string last loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tutorial
{
	private IList<TutorialStep> m_steps;
	private TutorialStep m_currentStep;
	private BoardDataFile m_boardDataFile;
	/// <summary>
	/// JSON exactly as last loaded, possibly null; Save compares against it to skip unchanged
	/// writes.
	/// </summary>
	private string m_loadedData;
	
	public Tutorial (BoardDataFile boardDataFile)
	{
		m_boardDataFile = boardDataFile;
		m_steps = new List<TutorialStep> ();
		Init ();
	}

	public int Count {
		get {
			return m_steps.Count;
		}
	}
	
	public TutorialStep currentStep {
		get {
			return m_currentStep;
		}
	}
	
	public int currentStepNum {
		get {
			// -1 when no step is current, so NextStep then moves to step 0.
			return m_currentStep == null ? -1 : m_steps.IndexOf (m_currentStep);
		}
	}
	
	public void FirstStep ()
	{
		SetCurrentStep (0);
	}

	public void NextStep ()
	{
		// From the last step this asks for index Count, which clears the current step.
		SetCurrentStep (currentStepNum + 1);
	}

	public TutorialStep SetCurrentStep (int n)
	{
		// Any out-of-range index, including past the end, clears the current step instead of
		// throwing.
		if (n >= 0 && n < m_steps.Count) {
			m_currentStep = m_steps [n];
		} else {
			m_currentStep = null;
		}
		ParseStepData ();
		return m_currentStep;
	}

	public TutorialStep AddAndSetCurrent ()
	{
		TutorialStep ts = new TutorialStep ();
		m_steps.Add (ts);
		// Not reparsed here; the new step's constructor already ran ParseData on its null
		// dictionary, giving defaults.
		m_currentStep = ts;
		return ts;
	}

	public TutorialStep InsertBeforeAndSetCurrent (int stepNum)
	{
		TutorialStep ts = new TutorialStep ();
		// stepNum may equal Count to append; List.Insert throws for indices outside 0..Count.
		m_steps.Insert (stepNum, ts);
		m_currentStep = ts;
		return ts;
	}

	public void CopyPrevToLast ()
	{
		int c = m_steps.Count;
		// With fewer than two steps the indices are out of range, e.g. Count 1 gives from -1, and
		// nothing is copied.
		CopyFromTo (c - 2, c - 1);
	}

	public void CopyFromTo (int from, int to)
	{
		int c = m_steps.Count;
		if (from == to || from < 0 || from >= c || to < 0 || to >= c) {
			return ;	
		}

		CopyData (m_steps [from], m_steps [to]);
		// Reparses only the current step; if the destination is not current, its fields keep
		// defaults until it is made current.
		ParseStepData ();
	}

	public void CopyData (TutorialStep source, TutorialStep dest)
	{
		// A JSON round trip gives dest its own dictionary rather than sharing source's; an empty
		// source makes dest empty.
		dest.FromString (source.GetString ());
	}

	public bool IsStepEmpty (int stepNum) {
		bool r = true;
		// Indices out of range count as empty.
		if (stepNum < 0 || stepNum >= m_steps.Count) {
			return r;
		}
		r = m_steps [stepNum].isEmpty;
		
		return r;
	}

	public void RemoveStep (int stepNum)
	{
		if (stepNum < 0 || stepNum >= m_steps.Count) {
			return ;
		}

		if (m_currentStep == m_steps [stepNum]) {
			// Drops the pointer first so it never refers to a removed step.
			m_currentStep = null;
		}

		m_steps [stepNum].Clear ();
		m_steps.RemoveAt (stepNum);
		
	}

	public void Clear ()
	{
		m_currentStep = null;

		foreach (TutorialStep s in m_steps) {
			s.Clear ();
		}
		m_steps.Clear ();
	}
	
	public void Save ()
	{
		string s = GetString ();
		// Only a non-null string equal to the loaded JSON is skipped; a null result is still
		// passed to SaveTutorial.
		if (s != null && s == m_loadedData) {
			return ;
		}
		m_boardDataFile.SaveTutorial (s);
	}
	
	private void ParseStepData ()
	{
		if (m_currentStep != null) {
			m_currentStep.ParseData ();
		}
	}
	
	private void Init ()
	{
		FromString (m_boardDataFile.LoadTutorial ());
	}
	
	private string GetString ()
	{
		string s = null;
	
		IDictionary<string, object> dict = GetDict ();
		if (null == dict) {
			s = null;
		} else {
			s = MiniJSON.Json.Serialize (dict);
		}
		
		return s;
	}
	
	private IDictionary<string, object> GetDict ()
	{
		IDictionary<string, object> dict = null;
		// A lone empty step counts as no tutorial and yields null; with more steps, empty ones
		// become null entries in the array.
		if (m_steps.Count > 0 && !(m_steps.Count == 1 && m_steps [0].isEmpty)) {
			dict = new Dictionary<string, object> ();
			dict ["s"] = GetArrayOfSteps ();
		}
		return dict;
	}

	private IDictionary<string, object> [] GetArrayOfSteps ()
	{
		IDictionary<string, object> [] ary = new IDictionary<string, object>[m_steps.Count];
		for (int i = 0; i < m_steps.Count; ++i) {
			ary [i] = m_steps [i].dict;
		}
		return ary;
	}
	
	private void FromString (string s)
	{
		// Clearing first makes a reload replace the steps rather than append to them.
		Clear ();

		m_loadedData = s;
		
		if (s == null || s == string.Empty) {
			return;
		}
		
		IDictionary<string, object> dict = MiniJSON.Json.Deserialize (s) as IDictionary<string, object>;

		// Items in the "s" list that are not objects become empty steps, because the as-cast
		// yields null.
		if (dict.ContainsKey ("s") ) {
			IList<object> ary = (IList<object>) dict ["s"];
			foreach (object o in ary) {
				TutorialStep step = new TutorialStep ();
				// Loaded steps are not parsed here; their fields are filled when SetCurrentStep
				// makes them current.
				step.dict = o as IDictionary<string, object>;
				m_steps.Add (step);
			}
		}
	}
}
