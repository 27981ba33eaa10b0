/*
 * Plays talk1 or talk2, picked at random, on a child Animator at random gaps of 6 to 12 seconds.
 * Start hashes the trigger names once and schedules the first play. Update fires a trigger and
 * reschedules each time the scheduled time is reached.
 */
using UnityEngine;

public class WizardAnimation : MonoBehaviour
{
    private Animator m_anim;

    private float m_nextAnimationTime;

    private int[] m_triggerIds;

    private float m_minSeconds = 6f;
    private float m_maxSeconds = 12f;

    void Start ()
    {
        m_anim = GetComponentInChildren<Animator>();
        if (null != m_anim)
        {
            m_triggerIds = new int[2];
            m_triggerIds[0] = Animator.StringToHash("talk1");
            m_triggerIds[1] = Animator.StringToHash("talk2");
            SetNextTime();
        }
    }
	
	void Update ()
    {
        // Without an Animator the time stays 0, so this is true every frame, but PlayAnimation
        // does nothing.
        if (Time.time >= m_nextAnimationTime)
        {
            PlayAnimation();
            SetNextTime();
        }
	}

    private void PlayAnimation()
    {
        if (null != m_anim)
        {
            // The int overload of Random.Range excludes the upper bound, so the index is 0 or 1.
            m_anim.SetTrigger(m_triggerIds[Random.Range(0, m_triggerIds.Length)]);
        }
    }

    private void SetNextTime()
    {
        // e.g. Time.time 30 and a draw of 8.5 schedules the next trigger at 38.5.
        m_nextAnimationTime = Random.Range(m_minSeconds, m_maxSeconds) + Time.time;
    }
}
