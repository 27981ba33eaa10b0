/*
 * Plays an animation at random intervals on either an Animator or a legacy Animation component.
 * Start prefers the Animator, hashing stateNames (or the single stateName when that array is
 * empty) into m_stateHashes; with neither component the script disables itself. Update fires once
 * Time.time passes the scheduled moment, plays a random state or clip, and schedules the next one
 * between minSeconds and maxSeconds later.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class RandomAnimation : MonoBehaviour
{
    public bool startRandom = true;
    public float minSeconds;
    public float maxSeconds = 5f;
    public string stateName = "Anim";
    public string[] stateNames;
    public string[] animationName;

    private float m_nextAnimationTime;
    private Animator m_anim;
    private IList<int> m_stateHashes;

    void Start()
    {
        m_anim = GetComponent<Animator>();
        if (m_anim != null)
        {
            m_stateHashes = new List<int>();
            if (stateNames.Length > 0)
            {
                foreach (string name in stateNames)
                {
                    m_stateHashes.Add(Animator.StringToHash(name));    
                }
            }
            else
            {
                m_stateHashes.Add(Animator.StringToHash(stateName));
            }
            // With startRandom false, m_nextAnimationTime stays 0, so the first Update plays at
            // once.
            if (startRandom)
            {
                SetNextTime();
            }
        }
        else if (animation == null)
        {
            enabled = false;
        }
        else if (startRandom)
        {
            SetNextTime();
        }
    }

    void Update()
    {
        if (Time.time >= m_nextAnimationTime)
        {
            PlayAnimation();
            SetNextTime();
        }
    }

    void PlayAnimation()
    {
        if (m_anim != null)
        {
            m_anim.Play(m_stateHashes[Random.Range(0, m_stateHashes.Count)]);
        }
        else if (animation != null)
        {
            // Cross-fades over 0.5 s if something is already playing, otherwise plays the chosen
            // clip directly; an empty animationName plays the default clip.
            if (animationName.Length > 0)
            {
                string name = animationName[Random.Range(0, animationName.Length)];
                if (animation.isPlaying)
                {
                    animation.CrossFade(name, 0.5f);
                }
                else
                {
                    animation.Play(name);
                }
            }
            else
            {
                animation.Play();
            }
        }
    }

    void SetNextTime()
    {
        m_nextAnimationTime = Random.Range(minSeconds, maxSeconds) + Time.time;
    }
}
