using UnityEngine;

/// <summary>
/// Sound effects of the board, the map and the dialogs. Each effect plays its own AudioSource,
/// set in the scene; while muted no effect plays.
/// </summary>
public class AudioSound : MonoBehaviour
{
	// board
	public AudioSource soundEmit;
	public AudioSource soundLine;
	public AudioSource soundLineCombo1;
	public AudioSource soundLineCombo2;
	public AudioSource soundMovingCells;
	public AudioSource soundNoLine;
	public AudioSource soundShieldDisappear;
	public AudioSource soundMonsterRemoved;
	public AudioSource soundFlyOut;
	public AudioSource soundStar;
	public AudioSource soundCollectPlate;
	public AudioSource soundCollectFigure;
	public AudioSource soundSelectInventory;
	public AudioSource soundStartLevel;
	public AudioSource soundWin;
	public AudioSource soundLoose;
	// dialogs
	public AudioSource soundClick;
	public AudioSource soundBrushSubmenu;
	// map
	public AudioSource soundBeep;
	public AudioSource soundMapCheckPoint;
	public AudioSource soundMapMonsterDance;
	public AudioSource soundHammer;
	public AudioSource soundMapMonsterShake;
	public AudioSource soundSelectTerminator;

	bool m_isMuted;

	public bool isMuted
	{
		get { return m_isMuted; }
		set { m_isMuted = value; }
	}

	public void Emit() { Play(soundEmit); }
	public void Line() { Play(soundLine); }
	public void LineCombo1() { Play(soundLineCombo1); }
	public void LineCombo2() { Play(soundLineCombo2); }
	public void MovingCells() { Play(soundMovingCells); }
	public void NoLine() { Play(soundNoLine); }
	public void ShieldDisappear() { Play(soundShieldDisappear); }
	public void MonsterRemoved() { Play(soundMonsterRemoved); }
	public void FlyOut() { Play(soundFlyOut); }
	public void Star() { Play(soundStar); }
	public void CollectPlate() { Play(soundCollectPlate); }
	public void CollectFigure() { Play(soundCollectFigure); }
	public void SelectInventory() { Play(soundSelectInventory); }
	public void StartLevel() { Play(soundStartLevel); }
	public void Win() { Play(soundWin); }
	public void Loose() { Play(soundLoose); }
	public void Click() { Play(soundClick); }
	public void BrushSubmenu() { Play(soundBrushSubmenu); }
	public void Beep() { Play(soundBeep); }
	public void MapCheckPoint() { Play(soundMapCheckPoint); }
	public void MapMonsterDance() { Play(soundMapMonsterDance); }
	public void Hammer() { Play(soundHammer); }
	public void MapMonsterShake() { Play(soundMapMonsterShake); }
	public void SelectTerminator() { Play(soundSelectTerminator); }

	/// <summary>
	/// Play restarts a source that is still playing, so a quick repeat is heard from the start.
	/// A source the scene left empty plays nothing.
	/// </summary>
	void Play(AudioSource source)
	{
		if (!m_isMuted && source != null)
		{
			source.Play();
		}
	}
}
