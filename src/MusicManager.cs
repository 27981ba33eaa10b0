/*
 * Plays one of four child audio sources that matches a MusicState and respects a saved on/off
 * flag. Start finds the sources by name and records their original volumes. Setting the state
 * picks the current source and, if music is on, fades out one other playing source and fades the
 * new one in. Win and Loose are stopped outright and play without a fade-in, while game and intro
 * music is paused and therefore resumes where it left off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	const float FADE_IN_TIME = 0.5f;
	const float FADE_OUT_TIME = 0.5f;

	
	//------------------------------------------------------------------------
	// Fields
	//------------------------------------------------------------------------
	AudioSource m_musicGame;
	AudioSource m_musicIntro;
	AudioSource m_musicWin;
	AudioSource m_musicLoose;

	// on/off
	bool m_isMusic = false;
	// current state
	MusicState m_state;
	
	/// <summary>
	/// These are the original volumes. They are restored after each fade-out so that the next play
	/// is not silent, and they are the targets for fade-in.
	/// </summary>
	IDictionary<AudioSource, float> m_mapAudioVolume;
	
	// current music
	AudioSource m_music;
	
	//------------------------------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------------------------------
	void Start () 
	{
		m_mapAudioVolume = new Dictionary<AudioSource, float> ();
		
		foreach (AudioSource a in transform.GetComponentsInChildren<AudioSource>()) 
		{
			// For each name, the first child found is used and later duplicates are ignored.
			m_mapAudioVolume [a] = a.volume;
			
			if (m_musicGame == null && a.name == "MusicGame") 
			{
				m_musicGame = a;
			} else if (m_musicIntro == null && a.name == "MusicIntro") 
			{
				m_musicIntro = a;
			} else if (m_musicWin == null && a.name == "MusicWin") 
			{
				m_musicWin = a;
			} else if (m_musicLoose == null && a.name == "MusicLoose") 
			{
				m_musicLoose = a;
			}
		}
		
		isMusic = Backup.instance.music;
		
		SetCurrentMusic ();
	}


	//------------------------------------------------------------------------
	// Properties
	//------------------------------------------------------------------------
	public bool isMusic {
		get { 
			return m_isMusic; 
		} 
		set { 
			// Only a real change toggles playback, so assigning the same value does nothing.
			if (value != m_isMusic) {
				m_isMusic = value;
				OnIsMusicChanged ();
			}
		}
	}
	
	public MusicState state 
	{
		get { 
			return m_state; 
		} 
		set { 
			if (value != m_state) 
			{
				m_state = value;
				
				// The current source is set before fading so that FadeOut can skip it.
				SetCurrentMusic ();
				
				OnStateChanged ();
			}
		}
	}
	
	//------------------------------------------------------------------------
	// Processing
	//------------------------------------------------------------------------
	void OnIsMusicChanged()
	{
		if (!m_isMusic) 
		{
			PauseAll ();
		} else 
		{
			PlayByState();
		}
	}
	
	void PauseAll()
	{
		m_musicGame.Pause ();
		m_musicIntro.Pause ();
		
		m_musicLoose.Stop ();
		m_musicWin.Stop ();
	}
	
	void PlayByState()
	{
		switch (m_state) 
		{
		case MusicState.Silence:
			PauseAll ();
			break;
		case MusicState.Game:
			m_musicGame.Play ();
			break;
		case MusicState.Intro:
			m_musicIntro.Play ();
			break;
		case MusicState.Win:
			m_musicWin.Play ();
			break;
		case MusicState.Loose:
			m_musicLoose.Play ();
			break;
		default:
			break;
		}
	}
	
	void FadeOut()
	{
		AudioSource playing = null;
		
		// Only the first playing non-current source is faded, checked in the order game, intro,
		// win, loose.
		if (!IsCurrent (m_musicGame) && m_musicGame.isPlaying) 
			playing = m_musicGame;
		else if (!IsCurrent (m_musicIntro) && m_musicIntro.isPlaying) 
			playing = m_musicIntro;
		else if (!IsCurrent (m_musicWin) && m_musicWin.isPlaying) 
			playing = m_musicWin;
		else if (!IsCurrent (m_musicLoose) && m_musicLoose.isPlaying) 
			playing = m_musicLoose;
		
		if (playing != null) 
		{
			// Volume is tweened from its present level to 0 over 0.5 s, and then Stop resets the
			// volume to the recorded value.
			LeanTween.value(gameObject, UpdateVolume, playing.volume, 0, FADE_OUT_TIME).setEase(LeanTweenType.easeInSine).setOnComplete(delegate(System.Object x) {
				Stop (playing);
			}).setOnUpdateParam(playing);
		}
	}
	
	void FadeIn()
	{
		if (m_music != null) 
		{
			m_music.Play();
			
			// Win and loose music start at their set volume without a fade.
			if (m_music != m_musicWin && m_music != m_musicLoose)
			{
				// Volume rises from 0 to the recorded level; for example, a source saved at 0.8
				// reaches 0.8 after 0.5 s.
				LeanTween.value(gameObject, UpdateVolume, 0, m_mapAudioVolume [m_music], FADE_IN_TIME).setEase(LeanTweenType.easeOutSine).setOnUpdateParam(m_music);
			}
		}
	}
	
	void UpdateVolume(float value, System.Object obj)
	{
		(obj as AudioSource).volume = value;
	}
	
	void Stop (AudioSource a)
	{
		if (a == m_musicWin || a == m_musicLoose) {
			a.Stop ();
		} else 
		{
			a.Pause();
		}
		
		a.volume = m_mapAudioVolume [a];
	}
	
	void OnStateChanged()
	{
		if (!m_isMusic)
			return;
		
		FadeOut ();
		FadeIn ();
	}
	
	void SetCurrentMusic()
	{
		switch (m_state) 
		{
		case MusicState.Silence:
			// With Silence there is no current source, so FadeIn does nothing and only the
			// fade-out runs.
			m_music = null;
			break;
		case MusicState.Game:
			m_music = m_musicGame;
			break;
		case MusicState.Intro:
			m_music = m_musicIntro;
			break;
		case MusicState.Win:
			m_music = m_musicWin;
			break;
		case MusicState.Loose:
			m_music = m_musicLoose;
			break;
		}
	}
	
	bool IsCurrent(AudioSource a)
	{
		return a == m_music;
	}
}
