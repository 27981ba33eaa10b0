/*
 * Opens and closes a submenu control with LeanTween opacity and scale tweens. isShown holds the
 * target state and is set when an animation starts; isAnimating stays true until the scale tween
 * completes. The scale captured at construction is the size restored on show.
 */
using UnityEngine;

public class MenuAnimator
{
    bool    m_isShown;
    bool    m_isAnimating;
    dfControl   m_subMenu;
    Vector3     m_localScale;

    public MenuAnimator(dfControl subMenu)
    {
        m_subMenu = subMenu;
        m_localScale = m_subMenu.transform.localScale;
    }
    public bool isShown { get { return m_isShown; } }
    public bool isAnimating { get { return m_isAnimating; } }

    /// <summary>
    /// Fades from the current opacity over 0.2 s and shrinks the control to zero. The control is
    /// hidden only in the scale-completion callback.
    /// </summary>
    public void HideAnimated()
    {
        m_isAnimating = true;
        LeanTween.cancel(m_subMenu.gameObject);
        float t = 0.2f;
        LeanTween.value(m_subMenu.gameObject, Helper.DFUpdateOpacity, m_subMenu.Opacity, 0.0f, t)
            .setOnUpdateParam(m_subMenu);
		
		LeanTween.scale(m_subMenu.gameObject, Vector3.zero    , t)
            .setEase(LeanTweenType.easeInQuad)
			.setOnComplete(() => 
            {
                m_isAnimating = false;
                m_subMenu.Hide();
            });  
            
        m_isShown = false;
    }
    /// <summary>
    /// Starts from zero scale and opacity. Opacity reaches 1 in 0.15 s (half of t), while scale
    /// grows to the stored size over 0.3 s with a slight easeOutBack overshoot.
    /// </summary>
    public void ShowAnimated()
    {
        m_isAnimating = true;
        LeanTween.cancel(m_subMenu.gameObject);

        m_subMenu.transform.localScale = Vector3.zero;
        m_subMenu.Opacity = 0.0f;
        m_subMenu.Show();

        float t = 0.3f;
        LeanTween.value(m_subMenu.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, t * 0.5f)
            .setOnUpdateParam(m_subMenu);

        LeanTween.scale(m_subMenu.gameObject, m_localScale    , t)
            .setEase(LeanTweenType.easeOutBack)
            .setOnComplete(() =>
            {
                m_isAnimating = false;
            }); 

        m_isShown = true;
    }

    public void ToggleMenu()
    {
        // Clicks during an animation are ignored rather than reversing it.
        if (m_isAnimating) return;
        if (m_isShown)
        {
            HideAnimated();
        }
        else
        {
            ShowAnimated();
        }
    }

    public void HideMenuInstantly()
    {
        // Cancelling the tweens also drops their completion callbacks, so the flags and the hide
        // are set here directly.
        LeanTween.cancel(m_subMenu.gameObject);
        m_isAnimating = false;
        m_subMenu.Hide();
        m_isShown = false;
    }
}
