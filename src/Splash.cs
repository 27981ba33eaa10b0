/*
 * Starts loading GameScene in the background and shows its progress as a percentage, e.g. 0.45
 * shows "LOADING 45%".
 */
using UnityEngine;

public class Splash : MonoBehaviour
{
	private AsyncOperation m_async;

	private void Awake()
	{
		m_async = Application.LoadLevelAsync("GameScene");
	}

	private void OnGUI()
	{
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.Label("LOADING " + Mathf.RoundToInt(m_async.progress * 100f) + "%");
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
    }
}
