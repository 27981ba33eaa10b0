/*
 * Writes the free ruby count of a LevelsRubySystem into a label that sits beside this panel. A
 * Show call made before Start is stored and replayed by Init, so callers need not wait for
 * initialization.
 */
using UnityEngine;

public class DFPanelRubies : MonoBehaviour
{
    public const string PanelRubies = "PanelRubies";        
    public const string LabelProgress = "LabelProgress";
    private dfPanel m_panel;    
    private dfLabel m_labelProgress;    
    
    private bool m_isInitialized;
    private LevelsRubySystem m_system;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        m_panel = GetComponent<dfPanel>(); 
        m_labelProgress = m_panel.Parent.Find<dfLabel>(LabelProgress);
        m_isInitialized = true;
        if (m_system != null)
        {
            Show(m_system);
            // Cleared so the deferred system is not kept after it has been replayed.
            m_system = null;
        }
    }

    public void Show(LevelsRubySystem system)
    {
        if (!m_isInitialized)
        {
            m_system = system;
            return;
        }        
        if (m_labelProgress != null)
        {
            m_labelProgress.Text = string.Format("{0}/{1}", system.freeRubies, 6);
        }        
    }
       
}
