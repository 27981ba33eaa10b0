/*
 * Process-wide singleton holding the game's shared services and flags. The static instance builds
 * the plain-object services (map model, game info, levels ruby system, friends, back office,
 * notifications, goods, factories, translations) when the type is first used. The scene components
 * (regular gifts, game log, game controller, effect camera, lives system, audio) stay null until
 * Init looks them up. Init must run once the scene is loaded and before ResetMap, IsIdleState or
 * isSoundMuted, which rely on those references. ResetMap clears saved progress, UpdateSocial
 * publishes it, and isSoundMuted raises SoundMuted on change.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CommonSpace
{
    #region Const

    /// <summary>
    /// Threshold in megabytes checked against SystemInfo.systemMemorySize by isSmallMemory; e.g. a
    /// 400 MB device counts as small, a 512 MB one does not.
    /// </summary>
    public const int MEMORY_SIZE_SMALL = 500;

    #endregion

    #region Fields

    /// <summary>
    /// Assigned in Init and null before it, as are m_regularGifts, m_gameController,
    /// m_gameEffectCamera, m_livesSystem and m_audioSound.
    /// </summary>
    private GameLog m_gameLog;
    private MapModel m_mapModel;
    private GameInfo m_gameInfo;
    /// <summary>
    /// Built on the first IsIdleState call and reused on every later call.
    /// </summary>
    private HashSet<GameState> m_idleStateSet;
    private LevelsRubySystem m_levelsRubySystem;
    private RegularGifts m_regularGifts;

    private FriendsManager m_friendsManager;
    /// <summary>
    /// Read from m_friendsManager.storage once in the constructor and not refreshed afterwards.
    /// </summary>
    private FriendsStorage m_friendsStorage;

    private Goods m_goods;
    private Translations m_translations;
    private GameController m_gameController;
    private Camera m_gameEffectCamera;
    private LivesSystem m_livesSystem;
    private Factories m_factories;
    private BackOffice m_backOffice;
    private Notifications m_notifications;
    private AudioSound m_audioSound;

    /// <summary>
    /// System RAM read once at construction; isSmallMemory is its only reader.
    /// </summary>
    private int m_memorySize;

    /// <summary>
    /// Public flags with no logic here; of these, ResetMap is the only code in this class that
    /// writes one (mapResetted).
    /// </summary>
    public bool editableLevelsChanged;
    public bool mapResetted;
    public int mapProgressFromLevel;
    public bool mapAutoPlay;
    public int usedInventories;
    public bool isMapAnimateToCurrent;
    public bool isMapShowProgress;

    #endregion

    #region Singleton

    /// <summary>
    /// Set by the static initializer, so the private constructor runs once, before any caller can
    /// reach instance.
    /// </summary>
    private static CommonSpace m_instance = new CommonSpace();

    public static CommonSpace instance
    {
        get
        {
            return m_instance;
        }
    }
    /// <summary>
    /// Private, so instance is the only way in; it builds only objects that need no scene, and
    /// scene lookups are left to Init.
    /// </summary>
    private CommonSpace()
    {
        m_memorySize = SystemInfo.systemMemorySize;
        m_mapModel = new MapModel();
        m_gameInfo = new GameInfo();
        m_levelsRubySystem = new LevelsRubySystem();
        m_friendsManager = new FriendsManager();
        m_friendsStorage = m_friendsManager.storage;
        m_backOffice = new BackOffice();
        m_notifications = new Notifications();
        m_goods = new Goods();
        m_factories = new Factories();
        m_translations = new Translations();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns null before Init has run; the same holds for regularGifts, gameController,
    /// gameEffectCamera, livesSystem and audioSound.
    /// </summary>
    public GameLog gameLog
    {
        get
        {
            return m_gameLog;
        }
    }

    public MapModel mapModel
    {
        get
        {
            return m_mapModel;
        }
    }

    public GameInfo gameInfo
    {
        get
        {
            return m_gameInfo;
        }
    }

    public FriendsManager friendsManager
    {
        get
        {
            return m_friendsManager;
        }
    }

    public Notifications notifications
    {
        get
        {
            return m_notifications;
        }
    }

    public Goods goods
    {
        get
        {
            return m_goods;
        }
    }

    public Translations translations
    {
        get
        {
            return m_translations;
        }
    }

    public LevelsRubySystem levelsRubySystem
    {
        get
        {
            return m_levelsRubySystem;
        }
    }

    public RegularGifts regularGifts
    {
        get
        {
            return m_regularGifts;
        }
    }

    public Factories factories
    {
        get
        {
            return m_factories;
        }
    }

    public bool isSmallMemory
    {
        get
        {
            return m_memorySize < MEMORY_SIZE_SMALL;
        }
    }

    #endregion

    #region Interface

    /// <summary>
    /// Resolves scene objects by tag (and the game log from MenuController.instance); if a tagged
    /// object is missing, FindWithTag returns null and the chained GetComponent or camera access
    /// throws, so every tag must exist in the loaded scene. Calling Init again replaces the
    /// references with the current scene's objects.
    /// </summary>
    public void Init()
    {
        m_regularGifts = GameObject.FindWithTag("RegularGifts").GetComponent<RegularGifts>();
        m_gameLog = MenuController.instance.GetComponent<GameLog>();
        m_gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
        // camera is the legacy GameObject shortcut to its Camera component.
        m_gameEffectCamera = GameObject.FindWithTag("GameEffectCamera").camera;
        m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
        m_audioSound = GameObject.FindWithTag("AudioSound").GetComponent<AudioSound>();
    }

    public GameController gameController
    {
        get
        {
            return m_gameController;
        }
    }

    public Camera gameEffectCamera
    {
        get
        {
            return m_gameEffectCamera;
        }
    }

    public LivesSystem livesSystem
    {
        get
        {
            return m_livesSystem;
        }
    }

    public BackOffice backOffice
    {
        get
        {
            return m_backOffice;
        }
    }

    public AudioSound audioSound
    {
        get
        {
            return m_audioSound;
        }
    }

    /// <summary>
    /// Wipes progress in a fixed order: cancels life and gift notifications, clears the Backup
    /// fields for passed board and level, registration date, tracking flags and first-action
    /// counters, resets the ruby, lives and gift systems plus friend scores and leaderboards, and
    /// commits Backup last, after every field is cleared. Needs Init, because m_livesSystem and
    /// m_regularGifts come from it.
    /// </summary>
    public void ResetMap()
    {
        m_notifications.CancelLife();
        m_notifications.CancelRegularGift();
        Backup.instance.passedBoard = string.Empty;
        Backup.instance.passedLevel = 0;
        Backup.instance.adxRegistration = false;
        Backup.instance.adxDay1ret = false;
        Backup.instance.adxDay7ret = false;
        Backup.instance.adxFirstBuy = false;
        Backup.instance.regDate = DateTime.MinValue;
        Backup.instance.currLevelNum = 0;
        Backup.instance.currLevelRetries = 0;
        Backup.instance.socialScoreForUpdate = -1;
        Backup.instance.gaFirstMap = 0;
        Backup.instance.gaFirstTouch = 0;
        Backup.instance.gaFirstPassIntro = 0;
        Backup.instance.gaFirstPlay = 0;
        Backup.instance.gaFirstBuy = 0;
        m_levelsRubySystem.Reset();
        m_livesSystem.Reset();
        m_regularGifts.Reset();
        // Left set for other code to read; nothing in this class clears it.
        mapResetted = true;
        m_friendsManager.UpdatePassedLevel(0, 0);
        m_friendsManager.ResetLevelScores();
        m_friendsManager.gPlay.ResetLiderboards();
        Backup.instance.Commit();
    }

    /// <summary>
    /// Publishes the higher of the map model's passed level and the level number in Settings' map
    /// game data; e.g. passed 12 with current 14 publishes 14. The friends manager gets that level
    /// plus total rubies, and gPlay gets the level and total score, with callbacks that only log
    /// the outcome.
    /// </summary>
    public void UpdateSocial()
    {
        int level = m_mapModel.GetPassedLevel();
        int currLevelNum = Settings.instance.mapGameData.levelNum;
        int levelForPublish = Mathf.Max(currLevelNum, level);
        m_friendsManager.UpdatePassedLevel(levelForPublish, m_levelsRubySystem.totalRubies);
        instance.friendsManager.gPlay.PublishLevel(levelForPublish, ok =>
                {
                    Debug.Log("PublishLevel " + ok);
                });
        instance.friendsManager.gPlay.PublicshTotalScore(m_levelsRubySystem.totalScore, ok =>
                {
                    Debug.Log("PublicshTotalScore " + ok);
                });
    }

    /// <summary>
    /// True when the game controller's current state is one of a fixed set of idle,
    /// tutorial-waiting and tutorial-selection states. Needs Init, since m_gameController is set
    /// there.
    /// </summary>
    public bool IsIdleState()
    {
        if (m_idleStateSet == null)
        {
            m_idleStateSet = new HashSet<GameState>();
            m_idleStateSet.Add(GameState.PLAYER_IDLE);
            m_idleStateSet.Add(GameState.GAME_IDLE);
            m_idleStateSet.Add(GameState.INTRO_IDLE);
            m_idleStateSet.Add(GameState.AVATARS_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_INTRO_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_AVATARS_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_GAME_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_WAIT_OPPONENT_STEP);
            m_idleStateSet.Add(GameState.TUTOR_WAIT_PLAYER_STEP_INFO);
            m_idleStateSet.Add(GameState.TUTOR_GAME_INFO_GAME_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_PLAYER_STEP_INFO_IDLE);
            m_idleStateSet.Add(GameState.TUTOR_PLAYER_SELECT_SOURCE);
            m_idleStateSet.Add(GameState.TUTOR_PLAYER_SELECT_TARGET);
            m_idleStateSet.Add(GameState.TUTOR_PLAYER_SELECT_INVENTORY);
            m_idleStateSet.Add(GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET);
        }
        return m_idleStateSet.Contains(m_gameController.state);
    }

    #endregion

    #region MyRegion

    /// <summary>
    /// Raised by the isSoundMuted setter only when the muted state really changes, carrying the new
    /// value.
    /// </summary>
    public event SoundMutedEventHandler SoundMuted;

    public delegate void SoundMutedEventHandler(bool isMuted);

    /// <summary>
    /// Reads and writes through m_audioSound, so Init must have run; assigning the current value
    /// again does nothing and raises no event.
    /// </summary>
    public bool isSoundMuted
    {
        get
        {
            return m_audioSound.isMuted;
        }
        set
        {
            if (value != m_audioSound.isMuted)
            {
                m_audioSound.isMuted = value;
                if (SoundMuted != null)
                {
                    SoundMuted(m_audioSound.isMuted);
                }
            }
        }
    }

    #endregion
}
