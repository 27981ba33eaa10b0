/*
 * Drives a dfPanel overlay that has a highlight sprite child: fades the panel in and out and can
 * pulse the highlight rectangle. Start finds the child named HSprite, records its starting
 * highlight rectangle and subscribes to visibility changes, so the other methods need Start to
 * have run. m_hPos and m_hSize hold the resting rectangle that the pulse scales around and
 * StopAnimation restores. Hiding the panel stops the pulse, and showing it restarts the pulse if
 * Animate(true) was set.
 */
using UnityEngine;

public class DFPanelMask : MonoBehaviour
{
    private const string HSprite = "HSprite";

    private dfPanel m_panel;
    private dfHSprite m_hSprite;
    /// <summary>
    /// True while Hide's fade-out tween runs; Show reads it to fade back in from partway instead of
    /// jumping to 0.
    /// </summary>
    private bool m_isHiding;
    private bool m_isAnimated;
    private Vector2 m_hPos;
    private Vector2 m_hSize;

    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_hSprite = m_panel.Find<dfHSprite>(HSprite);
        m_hPos = m_hSprite.HighlightPosition;
        m_hSize = m_hSprite.HighlightSize;
        m_panel.IsVisibleChanged += HandleIsVisibleChanged;
    }

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        if (value)
        {
            if (m_isAnimated)
            {
                StartAnimation();
            }
        }
        else
        {
            StopAnimation();
        }
    }

    /// <summary>
    /// Returns early if already visible and not fading out. During a fade-out it cancels the tween
    /// and fades up from the current opacity; otherwise it starts from 0. Either way it reaches 1
    /// over 0.5 s.
    /// </summary>
    public void Show()
    {
        if (m_panel.IsVisible && (! m_isHiding))
        {
            return;
        }
        LeanTween.cancel(gameObject);
        if (! m_isHiding)
        {
            m_panel.Opacity = 0;
        }
        m_panel.Show();
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1, 0.5f).setOnUpdateParam(m_panel);
    }

    /// <summary>
    /// Fades from 1 to 0 over 0.5 s; the completion callback then hides the panel and clears
    /// m_isHiding.
    /// </summary>
    public void Hide()
    {
        if (! m_panel.IsVisible)
        {
            return;
        }
        m_isHiding = true;
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1, 0, 0.5f).setOnUpdateParam(m_panel).setOnComplete(x =>
            {
                m_panel.Hide();
                m_isHiding = false;
            });
    }

    public void HideInstantly()
    {
        m_panel.Hide();
    }

    /// <summary>
    /// Stores the new resting rectangle before StopAnimation, so stopping restores the new values,
    /// then applies them and restarts the pulse if it is enabled.
    /// </summary>
    public void HighlightPositionSize(Vector2 pos, Vector2 size)
    {
        m_hPos = pos;
        m_hSize = size;
        StopAnimation();
        m_hSprite.HighlightPosition = pos;
        m_hSprite.HighlightSize = size;
        if (m_isAnimated)
        {
            StartAnimation();
        }
    }

    /// <summary>
    /// Turns a viewport point (0 to 1, y measured from the bottom) into a top-left screen position
    /// that centers the rectangle on it; e.g. a 1000x800 screen, viewport (0.5, 0.25) and size
    /// (100, 50) give pos (450, 575).
    /// </summary>
    public void HighlightViewportPositionSize(Vector2 viewport, Vector2 size)
    {
        Vector2 screenSize = m_panel.GUIManager.GetScreenSize();
        Vector2 pos = new Vector2(screenSize.x * viewport.x - size.x * 0.5f,
            screenSize.y * (1.0f - viewport.y) - size.y * 0.5f);
        HighlightPositionSize(pos, size);
    }

    public void Animate(bool anim)
    {
        if (m_isAnimated != anim)
        {
            m_isAnimated = anim;
            if (! m_isAnimated)
            {
                StopAnimation();
            }
            else
            {
                StartAnimation();
            }
        }
    }

    /// <summary>
    /// Restores the resting rectangle only when a tween was running on the sprite.
    /// </summary>
    private void StopAnimation()
    {
        if (LeanTween.isTweening(m_hSprite.gameObject))
        {
            LeanTween.cancel(m_hSprite.gameObject);
            m_hSprite.HighlightPosition = m_hPos;
            m_hSprite.HighlightSize = m_hSize;
        }
    }

    /// <summary>
    /// Returns early so a second tween is never stacked; the value ping-pongs from 1 to 1.2 over
    /// 0.7 s with sine easing.
    /// </summary>
    private void StartAnimation()
    {
        if (LeanTween.isTweening(m_hSprite.gameObject))
        {
            return;
        }
        LeanTween.value(m_hSprite.gameObject, AnimHighlight, 1f, 1.2f, 0.7f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
    }

    /// <summary>
    /// Grows the rectangle about its center by moving the corner back half the growth; e.g. size
    /// (100, 40) at 1.2 becomes (120, 48) with the position moved by (-10, -4).
    /// </summary>
    private void AnimHighlight(float value)
    {
        m_hSprite.HighlightSize = m_hSize * value;
        m_hSprite.HighlightPosition = m_hPos + m_hSize * ((1.0f - value) * 0.5f);
    }
}
