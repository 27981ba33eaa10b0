/*
 * Animates two hint sprites found by name under this object's panel: a down arrow and a ring of
 * circles. Public methods take viewport coordinates, convert them to panel pixels with y flipped,
 * and then loop a drag gesture between two points, bounce the arrow in place, or pulse the
 * circles. Everything runs on LeanTween tweens tied to each sprite's game object, plus one
 * coroutine for the drag loop, so each show call cancels that sprite's tweens first, and the hide
 * methods stop coroutines and cancel tweens. Start must run before any show or hide call, since it
 * resolves both sprites and records their base scales.
 */
using System.Collections;
using UnityEngine;

public class DFSpriteArrowDown : MonoBehaviour
{
    /// <summary>
    /// Child control names passed to Find in Start; a missing child leaves the field null and later
    /// calls fail.
    /// </summary>
    const string SpriteArrowDown = "SpriteArrowDown";
    const string SpriteCircles = "SpriteCircles";
    
    dfPanel m_panel;
    dfSprite m_spriteArrowDown;
    dfSprite m_spriteCircles;
    
    /// <summary>
    /// Ids of the latest fade-in tweens, so HideArrow can cancel just that fade before fading out
    /// from the current opacity.
    /// </summary>
    int m_fadeInId;
    int m_fadeInCirclesId;

    Vector3 m_startScale;
    /// <summary>
    /// The circles' base is half the authored scale, and the loops grow it to four times that,
    /// which ends at twice the authored scale.
    /// </summary>
    Vector3 m_startScaleCircles;

    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_spriteArrowDown = m_panel.Find<dfSprite>(SpriteArrowDown);
        m_spriteArrowDown.IsVisible = false;
        
        m_spriteCircles = m_panel.Find<dfSprite>(SpriteCircles);
        m_spriteCircles.IsVisible = false;

        m_startScale = m_spriteArrowDown.transform.localScale;
        m_startScaleCircles = m_spriteCircles.transform.localScale / 2f;
    }

    public void ShowArrowDragFromTo(Vector2 viewportSource, Vector2 viewportTarget)
    {
        Vector2 size = m_panel.GUIManager.GetScreenSize();
        // Example: on an 800x600 screen, viewport (0.25, 0.8) gives (200, 120), because y is
        // flipped from the viewport's bottom-up axis.
        Vector2 posSource = new Vector2((int)(size.x * viewportSource.x), (int)(size.y * (1.0f - viewportSource.y)));
        Vector2 posTarget = new Vector2((int)(size.x * viewportTarget.x), (int)(size.y * (1.0f - viewportTarget.y)));
        ShowArrowDrag(posSource, posTarget);
    }

    public void ShowArrowDrag(Vector2 posSource, Vector2 posTarget)
    {
        float time = 0.7f;
        ShowCircles(posSource, time);

        m_spriteArrowDown.BringToFront();
        LeanTween.cancel(m_spriteArrowDown.gameObject);
        m_spriteArrowDown.Opacity = 0;

        float distance = Vector2.Distance(posSource, posTarget);
        // Drag duration grows with pixel distance: 300 px takes 0.9 s.
        float dragTime = distance * 0.003f;
        float delayTime = 0.5f;

        StartCoroutine(ShowDragDrop(posSource, posTarget, time, dragTime, delayTime));
        m_spriteArrowDown.Show();
    }

    IEnumerator ShowDragDrop(Vector2 posSource, Vector2 posTarget, float time, float dragTime, float delayTime)
    {
        // One loop period is the shrink-in, the drag, the grow-out and a pause; for 300 px that is
        // 0.7 + 0.9 + 0.7 + 0.5 = 2.8 s, so each pass ends before the next starts.
        float fullTime = time + dragTime + time + delayTime;

        // Runs until a hide method calls StopAllCoroutines; each pass resets the arrow to the
        // source at 1.3x scale.
        while (true)
        {
            m_spriteArrowDown.RelativePosition = posSource;
            m_spriteArrowDown.transform.localScale = m_startScale * 1.3f;
            // Fades in over 70% of the shrink, so the arrow is fully opaque before the drag
            // begins.
            m_fadeInId = LeanTween.value(
                            m_spriteArrowDown.gameObject, 
                            Helper.DFUpdateOpacity,
                            0.0f, 1.0f, time * 0.7f)
                            .setOnUpdateParam(m_spriteArrowDown).id;

            // Chained: shrink to base scale, then move source to target, then grow back to 1.3x
            // while fading out.
            LeanTween.scale(m_spriteArrowDown.gameObject, m_startScale, time)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnComplete((x)=>{
                    LeanTween.value(m_spriteArrowDown.gameObject, 
                                posSource, posTarget, dragTime)
                                .setEase(LeanTweenType.easeInOutSine)
                                .setOnUpdate((Vector2 v)=>{
                                    m_spriteArrowDown.RelativePosition = v;
                                })
                                .setOnComplete((y)=>{
                        LeanTween.scale(m_spriteArrowDown.gameObject, m_startScale * 1.3f, time)
                            .setEase(LeanTweenType.easeInOutSine);

                        // The fade starts halfway through the grow and ends with it, so the arrow
                        // is invisible before the next pass.
                        LeanTween.value(m_spriteArrowDown.gameObject, 
                            Helper.DFUpdateOpacity,
                            1.0f, 0.0f, time * 0.5f)
                            .setDelay(time * 0.5f)
                            .setOnUpdateParam(m_spriteArrowDown);
                    });
                });
            yield return new WaitForSeconds(fullTime);
        }
    }

    void ShowCircles(Vector2 pos, float time)
    {
        m_spriteCircles.BringToFront();
        LeanTween.cancel(m_spriteCircles.gameObject);
        m_spriteCircles.Opacity = 0;

        // The circle loop runs twice as long as the arrow steps, 1.4 s by default.
        time *= 2.0f;
        
        // Subtracting half the size centres the circles on pos; the arrow is placed with its
        // corner at pos instead.
        m_spriteCircles.RelativePosition = pos - m_spriteCircles.Size * 0.5f;
        m_fadeInCirclesId = LeanTween.value(
            m_spriteCircles.gameObject, 
            Helper.DFUpdateOpacity,
            0.0f, 1.0f, 0.5f)
            .setOnUpdateParam(m_spriteCircles).id;

        m_spriteCircles.transform.localScale = m_startScaleCircles;
        // Clamp looping restarts from the small scale each cycle, so the ring expands and fades
        // over and over.
        LeanTween.scale(m_spriteCircles.gameObject, m_startScaleCircles * 4f, time)
            .setLoopClamp()
            .setEase(LeanTweenType.easeOutSine);

        LeanTween.value(m_spriteCircles.gameObject, 
            Helper.DFUpdateOpacity,
            1.0f, 0.0f, time)
            .setOnUpdateParam(m_spriteCircles)
            .setLoopClamp()
            .setEase(LeanTweenType.easeInSine);

        m_spriteCircles.Show();
    }

    public void ShowCircles(Vector2 viewportPos)
    {
        Vector2 size = m_panel.GUIManager.GetScreenSize();
        Vector2 pos = new Vector2((int)(size.x * viewportPos.x), (int)(size.y * (1.0f - viewportPos.y)));
        ShowCircles(pos, 0.7f);
    }

    public void ShowArrow(Vector2 viewport)
    {
        Vector2 size = m_panel.GUIManager.GetScreenSize();
        Vector2 pos = new Vector2((int)(size.x * viewport.x), (int)(size.y * (1.0f - viewport.y)));
        ShowArrow(pos, true);
    }

    /// <summary>
    /// The bool is never read; it only tells this pixel-position overload apart from the viewport
    /// one.
    /// </summary>
    public void ShowArrow(Vector2 pos, bool dummy)
    {
        m_spriteCircles.BringToFront();
        m_spriteArrowDown.BringToFront();

        LeanTween.cancel(m_spriteCircles.gameObject);
        LeanTween.cancel(m_spriteArrowDown.gameObject);

        m_spriteCircles.Opacity = 0;
        m_spriteArrowDown.Opacity = 0;

        m_spriteCircles.RelativePosition = pos - m_spriteCircles.Size * 0.5f;
        m_spriteArrowDown.RelativePosition = pos;

        m_fadeInId = LeanTween.value(m_spriteArrowDown.gameObject, 
            Helper.DFUpdateOpacity,
            0.0f, 1.0f, 0.5f)
            .setOnUpdateParam(m_spriteArrowDown).id;

        m_fadeInCirclesId = LeanTween.value(m_spriteCircles.gameObject, 
            Helper.DFUpdateOpacity,
            0.0f, 1.0f, 0.5f)
            .setOnUpdateParam(m_spriteCircles).id;

        Vector2 posDown = pos;
        float time = 0.7f;

        // The arrow bounces between pos and a point 10% of its width left and 15% of its height
        // up.
        posDown.x -= m_spriteArrowDown.Width * 0.1f;
        posDown.y -= m_spriteArrowDown.Height * 0.15f;

        // AnimateArrow takes a Vector3, so each tweened Vector2 is widened with z set to 0.
        LeanTween.value(m_spriteArrowDown.gameObject, AnimateArrow, pos, posDown, time)
            .setEase(LeanTweenType.easeInOutSine)
            .setLoopPingPong();

        m_spriteArrowDown.transform.localScale = m_startScale;
        LeanTween.scale(m_spriteArrowDown.gameObject, m_startScale * 1.3f, time)
            .setEase(LeanTweenType.easeInOutSine)
            .setLoopPingPong();


        m_spriteArrowDown.Show();

        // Doubled after the arrow tweens so the circles use 1.4 s while the arrow ping-pongs every
        // 0.7 s.
        time *= 2.0f;
        m_spriteCircles.transform.localScale = m_startScaleCircles;
        LeanTween.scale(m_spriteCircles.gameObject, m_startScaleCircles * 4, time)
            .setLoopClamp()
            .setEase(LeanTweenType.easeOutSine);

        LeanTween.value(m_spriteCircles.gameObject, 
            Helper.DFUpdateOpacity,
            1.0f, 0.0f, time)
            .setOnUpdateParam(m_spriteCircles)
            .setLoopClamp()
            .setEase(LeanTweenType.easeInSine);
        m_spriteCircles.Show();
    }

    public void HideArrowInstantly()
    {
        HideArrowNoAnim();
        HideCirclesNoAnim();
    }

    /// <summary>
    /// StopAllCoroutines also ends the drag loop, which would otherwise start new tweens on its
    /// next pass.
    /// </summary>
    void HideArrowNoAnim()
    {
        StopAllCoroutines();

        m_spriteArrowDown.Hide();
        LeanTween.cancel(m_spriteArrowDown.gameObject);
    }

    void HideCirclesNoAnim()
    {
        StopAllCoroutines();

        m_spriteCircles.Hide();
        LeanTween.cancel(m_spriteCircles.gameObject);
    }

    /// <summary>
    /// Fades each visible sprite out, then hides it without animation; the fade length scales with
    /// current opacity, so opacity 0.6 fades in 0.3 s.
    /// </summary>
    public void HideArrow()
    {
        StopAllCoroutines();

        if(m_spriteArrowDown.IsVisible)
        {
            // Only the fade-in is cancelled, so it cannot fight the fade-out; position and scale
            // tweens keep running until HideArrowNoAnim cancels them.
            LeanTween.cancel(m_spriteArrowDown.gameObject, m_fadeInId);

            LeanTween.value(m_spriteArrowDown.gameObject, 
                Helper.DFUpdateOpacity,
                m_spriteArrowDown.Opacity, 0.0f, 0.5f * m_spriteArrowDown.Opacity)
                .setOnUpdateParam(m_spriteArrowDown)
                .setOnComplete(HideArrowNoAnim);
        }
        if(m_spriteCircles.IsVisible)
        {
            LeanTween.cancel(m_spriteCircles.gameObject, m_fadeInCirclesId);
            
            LeanTween.value(m_spriteCircles.gameObject, 
                Helper.DFUpdateOpacity,
                m_spriteCircles.Opacity, 0.0f, 0.5f * m_spriteCircles.Opacity)
                .setOnUpdateParam(m_spriteCircles)
                .setOnComplete(HideCirclesNoAnim);
        }
    }

    /// <summary>
    /// Tween callback that moves the arrow during the bounce in ShowArrow.
    /// </summary>
    void AnimateArrow(Vector3 value)
    {
        m_spriteArrowDown.RelativePosition = value;
    }
}
