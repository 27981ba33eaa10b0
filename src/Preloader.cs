/*
 * Draws a loading image on each GUI pass while the server backup loads. When the backup reports
 * that it has loaded, Update loads the max rubies and starts loading the game scene
 * asynchronously. IsPreloaded latches to true, and m_isGameLoading ensures the scene load starts
 * only once.
 */
using UnityEngine;

public class Preloader : MonoBehaviour
{	
	
	public Texture2D loadTexture;
	
	public Texture2D spinTexture;
	
	public float minimumTimeout = 5.0f;
	
	public bool enableSpin = true;
	public Vector2 spinPivot = new Vector2(412.0f, 380.0f);
	public float spinPeriod = 8.0f;

	public bool enableLabel = true;
	public int labelFontSize = 10;
	public Vector2 labelPosition = new Vector2(10, 10);

    private bool m_isPreloaded;
    private bool m_isGameLoading;

	void Start ()
    {
        Backup.instance.InitServerBackup("myViewerId");
	}

    void Update()
    {
        if (!m_isGameLoading && IsPreloaded())
        {
            m_isGameLoading = true;
            CommonSpace.instance.levelsRubySystem.LoadMaxRubies();
            LoadGame();
        }
    }

    void OnGUI()
    {
        ScreenSettings.instance.SetGuiMatrix();
        DrawLoadTexture();
    }

    private void DrawLoadTexture()
    {
        // The width follows the height scale factor, and the image is centred horizontally.
        float scaleFactor = ScreenSettings.height / loadTexture.height;
        float logoWidth = scaleFactor * loadTexture.width;
        Rect logoPosition = new Rect((ScreenSettings.width - logoWidth) * 0.5f, 0, logoWidth, ScreenSettings.height);
        Rect logoUV = new Rect(0, 0, 1, 1);
        GUI.DrawTextureWithTexCoords(logoPosition, loadTexture, logoUV);
    }

    private bool IsPreloaded()
    {
        if (!m_isPreloaded)
        {
            m_isPreloaded = Backup.instance.isServerBackupLoaded;
        }
        return m_isPreloaded;
    }

    private void LoadGame()
    {
        Application.LoadLevelAsync("GameScene");
    }
	
}
