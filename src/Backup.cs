using System;
using System.Collections.Generic;
using System.Reflection;

using MiniJSON;
using UnityEngine;

/// <summary>
/// The player's saved progress: one dictionary of keys and values, kept in PlayerPrefs. Setters change only the
/// dictionary in memory; Commit writes it and hands the whole of it to the server backup. Saved dictionaries
/// (PersistentData) are kept as JSON text, so Load* gives them back in MiniJSON shapes (long, double, string, bool,
/// List of object, Dictionary of string and object), or null when nothing is saved under the key.
/// </summary>
public class Backup
{
    #region Const

    private const string PREFS_KEY = "BACKUP";

    private const string PASSED_LEVEL = "PASSED_LEVEL";
    private const string PASSED_EDIT_LEVEL = "PASSED_EDIT_LEVEL";
    private const string PASSED_BOARD = "PASSED_BOARD";
    private const string PASSED_EDIT_BOARD = "PASSED_EDIT_BOARD";
    private const string CURR_LEVEL_NUM = "CURR_LEVEL_NUM";
    private const string CURR_LEVEL_RETRIES = "CURR_LEVEL_RETRIES";
    private const string CURR_LOST_LEVEL_NUM = "CURR_LOST_LEVEL_NUM";
    private const string SOCIAL_SCORE_FOR_UPDATE = "SOCIAL_SCORE_FOR_UPDATE";
    private const string REG_DATE = "REG_DATE";
    private const string SOUND = "SOUND";
    private const string MUSIC = "MUSIC";
    private const string STRICT_FIGURES = "STRICT_FIGURES";
    private const string EARLY_TUTORIAL_PATH = "EARLY_TUTORIAL_PATH";
    private const string GA_FIRST_MAP = "GA_FIRST_MAP";
    private const string GA_FIRST_TOUCH = "GA_FIRST_TOUCH";
    private const string GA_FIRST_PASS_INTRO = "GA_FIRST_PASS_INTRO";
    private const string GA_FIRST_PLAY = "GA_FIRST_PLAY";
    private const string GA_FIRST_BUY = "GA_FIRST_BUY";
    private const string ADX_REGISTRATION = "ADX_REGISTRATION";
    private const string ADX_DAY1_RET = "ADX_DAY1_RET";
    private const string ADX_DAY7_RET = "ADX_DAY7_RET";
    private const string ADX_FIRST_BUY = "ADX_FIRST_BUY";
    private const string NOTIFICATION_ID = "NOTIFICATION_ID";
    private const string NOTIFICATION_LIFE_ID = "NOTIFICATION_LIFE_ID";
    private const string NOTIFICATION_GIFT_ID = "NOTIFICATION_GIFT_ID";
    private const string NOTIFICATION_REGULAR_GIFT_ID = "NOTIFICATION_REGULAR_GIFT_ID";
    private const string LIVES = "LIVES";
    private const string LEVELS_SCORES = "LEVELS_SCORES";
    private const string RUBIES = "RUBIES";
    private const string REGULAR_GIFTS = "REGULAR_GIFTS";
    private const string INVENTORY = "INVENTORY";
    private const string SAVED_GAME_MAP = "SAVED_GAME_MAP";
    private const string SAVED_GAME_MENU = "SAVED_GAME_MENU";

    #endregion

    private static Backup m_instance = new Backup();

    private IDictionary<string, object> m_dict;
    private ServerBackup m_serverBackup;
    private bool m_isServerBackupRead;

    public static Backup instance
    {
        get
        {
            return m_instance;
        }
    }

    private Backup()
    {
        if (PlayerPrefs.HasKey(PREFS_KEY))
        {
            m_dict = Json.Deserialize(PlayerPrefs.GetString(PREFS_KEY)) as IDictionary<string, object>;
        }
        if (m_dict == null)
        {
            m_dict = new Dictionary<string, object>();
        }
    }

    #region Progress

    public int passedLevel { get { return GetInt(PASSED_LEVEL, 0); } set { m_dict[PASSED_LEVEL] = value; } }
    public int passedEditLevel { get { return GetInt(PASSED_EDIT_LEVEL, 0); } set { m_dict[PASSED_EDIT_LEVEL] = value; } }
    /// <summary>
    /// Passed level by name, as older versions kept it; MapModel turns it into passedLevel and blanks it.
    /// </summary>
    public string passedBoard { get { return GetString(PASSED_BOARD); } set { m_dict[PASSED_BOARD] = value; } }
    public string passedEditBoard { get { return GetString(PASSED_EDIT_BOARD); } set { m_dict[PASSED_EDIT_BOARD] = value; } }
    public int currLevelNum { get { return GetInt(CURR_LEVEL_NUM, 0); } set { m_dict[CURR_LEVEL_NUM] = value; } }
    public int currLevelRetries { get { return GetInt(CURR_LEVEL_RETRIES, 0); } set { m_dict[CURR_LEVEL_RETRIES] = value; } }
    public int currLostLevelNum { get { return GetInt(CURR_LOST_LEVEL_NUM, 0); } set { m_dict[CURR_LOST_LEVEL_NUM] = value; } }
    /// <summary>
    /// Social score waiting to be sent; -1 when none is waiting.
    /// </summary>
    public int socialScoreForUpdate { get { return GetInt(SOCIAL_SCORE_FOR_UPDATE, -1); } set { m_dict[SOCIAL_SCORE_FOR_UPDATE] = value; } }
    /// <summary>
    /// Install date; DateTime.MinValue until it is recorded.
    /// </summary>
    public DateTime regDate
    {
        get
        {
            object value;
            return m_dict.TryGetValue(REG_DATE, out value) ? new DateTime(Convert.ToInt64(value)) : DateTime.MinValue;
        }
        set
        {
            m_dict[REG_DATE] = value.Ticks;
        }
    }

    #endregion

    #region Options and once-only flags

    public bool sound { get { return GetBool(SOUND, true); } set { m_dict[SOUND] = value; } }
    public bool music { get { return GetBool(MUSIC, true); } set { m_dict[MUSIC] = value; } }
    public bool strictFigures { get { return GetBool(STRICT_FIGURES, false); } set { m_dict[STRICT_FIGURES] = value; } }
    public bool earlyTutorialPath { get { return GetBool(EARLY_TUTORIAL_PATH, false); } set { m_dict[EARLY_TUTORIAL_PATH] = value; } }
    public int gaFirstMap { get { return GetInt(GA_FIRST_MAP, 0); } set { m_dict[GA_FIRST_MAP] = value; } }
    public int gaFirstTouch { get { return GetInt(GA_FIRST_TOUCH, 0); } set { m_dict[GA_FIRST_TOUCH] = value; } }
    public int gaFirstPassIntro { get { return GetInt(GA_FIRST_PASS_INTRO, 0); } set { m_dict[GA_FIRST_PASS_INTRO] = value; } }
    public int gaFirstPlay { get { return GetInt(GA_FIRST_PLAY, 0); } set { m_dict[GA_FIRST_PLAY] = value; } }
    public int gaFirstBuy { get { return GetInt(GA_FIRST_BUY, 0); } set { m_dict[GA_FIRST_BUY] = value; } }
    public bool adxRegistration { get { return GetBool(ADX_REGISTRATION, false); } set { m_dict[ADX_REGISTRATION] = value; } }
    public bool adxDay1ret { get { return GetBool(ADX_DAY1_RET, false); } set { m_dict[ADX_DAY1_RET] = value; } }
    public bool adxDay7ret { get { return GetBool(ADX_DAY7_RET, false); } set { m_dict[ADX_DAY7_RET] = value; } }
    public bool adxFirstBuy { get { return GetBool(ADX_FIRST_BUY, false); } set { m_dict[ADX_FIRST_BUY] = value; } }
    public int notificationId { get { return GetInt(NOTIFICATION_ID, 0); } set { m_dict[NOTIFICATION_ID] = value; } }
    public int notificationLifeId { get { return GetInt(NOTIFICATION_LIFE_ID, 0); } set { m_dict[NOTIFICATION_LIFE_ID] = value; } }
    public int notificationGiftId { get { return GetInt(NOTIFICATION_GIFT_ID, 0); } set { m_dict[NOTIFICATION_GIFT_ID] = value; } }
    public int notificationRegularGiftId { get { return GetInt(NOTIFICATION_REGULAR_GIFT_ID, 0); } set { m_dict[NOTIFICATION_REGULAR_GIFT_ID] = value; } }

    #endregion

    #region Saved dictionaries

    public void SaveLives(PersistentData data) { SaveData(LIVES, data); }
    public PersistentData LoadLives() { return LoadData(LIVES); }
    public void SaveLevelsScores(PersistentData data) { SaveData(LEVELS_SCORES, data); }
    public PersistentData LoadLevelsScores() { return LoadData(LEVELS_SCORES); }
    public void SaveRubies(PersistentData data) { SaveData(RUBIES, data); }
    public PersistentData LoadRubies() { return LoadData(RUBIES); }
    public void SaveRegularGifts(PersistentData data) { SaveData(REGULAR_GIFTS, data); }
    public PersistentData LoadRegularGifts() { return LoadData(REGULAR_GIFTS); }
    public void SaveInventory(PersistentData data) { SaveData(INVENTORY, data); }
    public PersistentData LoadInventory() { return LoadData(INVENTORY); }

    /// <summary>
    /// One saved game per game slot (map or menu); a later save of the slot replaces it. No data deletes it.
    /// </summary>
    public void SaveGame(GameData gameData, PersistentData data)
    {
        if (data == null)
        {
            DeleteSavedGame(gameData);
        }
        else
        {
            SaveData(GetGameKey(gameData), data);
        }
    }

    public PersistentData LoadGame(GameData gameData)
    {
        return LoadData(GetGameKey(gameData));
    }

    public void DeleteSavedGame(GameData gameData)
    {
        Remove(GetGameKey(gameData));
    }

    public void Remove(string key)
    {
        m_dict.Remove(key);
    }

    /// <summary>
    /// Drops every entry under a key this class does not use, such as keys of older versions or of another copy.
    /// </summary>
    public void DeleteUnusedKeys()
    {
        HashSet<string> keys = new HashSet<string>();
        foreach (FieldInfo field in typeof(Backup).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (field.IsLiteral)
            {
                keys.Add(field.GetRawConstantValue().ToString());
            }
        }
        foreach (string key in new List<string>(m_dict.Keys))
        {
            if (!keys.Contains(key))
            {
                m_dict.Remove(key);
            }
        }
    }

    #endregion

    #region Commit and server backup

    /// <summary>
    /// Writes the store to PlayerPrefs and hands a copy of the whole of it to the server backup (which ignores it
    /// until the server row has been read).
    /// </summary>
    public void Commit()
    {
        PlayerPrefs.SetString(PREFS_KEY, Json.Serialize(m_dict));
        PlayerPrefs.Save();
        if (m_serverBackup != null)
        {
            m_serverBackup.Save(new Dictionary<string, object>(m_dict));
        }
    }

    /// <summary>
    /// Starts reading the server copy of the save for this viewer id (a VKontakte viewer id).
    /// </summary>
    public void InitServerBackup(string viewerId)
    {
        m_isServerBackupRead = false;
        m_serverBackup = new ServerBackup(viewerId, FriendsManager.VK);
    }

    /// <summary>
    /// True once the server copy has been read, with or without a row. On the first true answer, a store that holds
    /// nothing yet (a new install) takes over the server copy.
    /// </summary>
    public bool isServerBackupLoaded
    {
        get
        {
            if (m_serverBackup == null || !m_serverBackup.isLoaded)
            {
                return false;
            }
            if (!m_isServerBackupRead)
            {
                m_isServerBackupRead = true;
                if (m_dict.Count == 0 && m_serverBackup.dict != null)
                {
                    m_dict = new Dictionary<string, object>(m_serverBackup.dict);
                }
            }
            return true;
        }
    }

    #endregion

    private string GetGameKey(GameData gameData)
    {
        return gameData.isMapGame ? SAVED_GAME_MAP : SAVED_GAME_MENU;
    }

    private void SaveData(string key, PersistentData data)
    {
        m_dict[key] = Json.Serialize(data.dict);
    }

    private PersistentData LoadData(string key)
    {
        object value;
        if (m_dict.TryGetValue(key, out value) && value != null)
        {
            IDictionary<string, object> dict = Json.Deserialize(value.ToString()) as IDictionary<string, object>;
            if (dict != null)
            {
                return new PersistentData(dict);
            }
        }
        return null;
    }

    private int GetInt(string key, int defaultValue)
    {
        object value;
        return m_dict.TryGetValue(key, out value) ? Convert.ToInt32(value) : defaultValue;
    }

    private bool GetBool(string key, bool defaultValue)
    {
        object value;
        return m_dict.TryGetValue(key, out value) ? Convert.ToBoolean(value) : defaultValue;
    }

    private string GetString(string key)
    {
        object value;
        return m_dict.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
    }
}
