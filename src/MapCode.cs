using UnityEngine;

/// <summary>
/// Hidden digit pad of the map. Each digit pressed is added to the code and the whole code is
/// sent through CodeChanged; clearing sends an empty code with the pad still visible, closing
/// sends an empty code with the pad hidden.
/// </summary>
public class MapCode : MonoBehaviour
{
	public delegate void CodeChangedEventHandler(MapCode mapCode, string code, bool isVisible);
	public event CodeChangedEventHandler CodeChanged;

	private const string ButtonDigit = "Button";
	private const string ButtonClear = "ButtonClear";
	private const string ButtonClose = "ButtonClose";
	private const string LabelCode = "LabelCode";

	private dfPanel m_panel;
	private dfLabel m_labelCode;
	private string m_code = string.Empty;

	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_labelCode = m_panel.Find<dfLabel>(LabelCode);
		for (int digit = 0; digit <= 9; digit++) {
			string digitText = digit.ToString();
			m_panel.Find<dfButton>(ButtonDigit + digitText).Click += (control, mouseEvent) => {
				SetCode(m_code + digitText);
			};
		}
		m_panel.Find<dfButton>(ButtonClear).Click += (control, mouseEvent) => {
			SetCode(string.Empty);
		};
		m_panel.Find<dfButton>(ButtonClose).Click += (control, mouseEvent) => {
			Hide();
			SendCode();
		};
		m_panel.Hide();
	}

	/// <summary>
	/// Hides the pad and forgets the code without sending it.
	/// </summary>
	public void Hide()
	{
		m_panel.Hide();
		ShowCode(string.Empty);
	}

	private void SetCode(string code)
	{
		ShowCode(code);
		SendCode();
	}

	private void ShowCode(string code)
	{
		m_code = code;
		m_labelCode.Text = code;
	}

	private void SendCode()
	{
		if (CodeChanged != null) {
			CodeChanged(this, m_code, m_panel.IsVisible);
		}
	}
}
