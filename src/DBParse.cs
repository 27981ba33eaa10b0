/*
 * Keeps a player's progress and per-level scores in two Parse classes, and reads friends' rows
 * back for leaderboards. One GameData row per player holds the last level, the star total and a
 * date. One GameScores row per player holds one field per level. Each row is found by a query on
 * the network-specific id column, created when the query returns nothing, cached in a field and
 * then saved in place; a call that finds the cache empty starts the load instead. Integer 0/1
 * flags set with Interlocked.Exchange block a second load, create or friends query while one is in
 * flight, and results that change game state are queued through UnityThreadExecutor.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Parse;


public class DBParse
{
    /// <summary>
    /// Cached GameData row of the current player. It is null until LoadMyObject finds a row or
    /// CreateMyObject saves a new one, and both methods reset it to null when they start.
    /// </summary>
    private ParseObject m_myObject;
    /// <summary>
    /// Cached GameScores row of the current player, holding one "L"+level field per level; it is
    /// filled by LoadMyScoresObject or CreateMyScoresObject.
    /// </summary>
    private ParseObject m_myScoresObject;

    /// <summary>
    /// Set to 1 while a GameData query or create is running. LoadMyObject and CreateMyObject return
    /// early while it is set, and every continuation path sets it back to 0.
    /// </summary>
    private int m_isLongOpMyObject = 0;
    /// <summary>
    /// The same guard for the GameScores row, shared by LoadMyScoresObject, CreateMyScoresObject
    /// and the fetch-and-save in UpdateLevelsScores.
    /// </summary>
    private int m_isLongOpMyScores = 0;

    /// <summary>
    /// Set to 1 when no SaveLevel upload is pending. SaveLevel drops it to 0, and it returns to 1
    /// only through the executor after a successful save, so a failed or cancelled save leaves it
    /// at 0.
    /// </summary>
    private int m_isScoreUpdated = 1;
    /// <summary>
    /// Set to 1 while LoadLevels has a friends query running; isScoreRequesting reads it.
    /// </summary>
    private int m_isScoresRequesting = 0;
    /// <summary>
    /// Set to 1 while LoadLevelScores has a per-level query running.
    /// </summary>
    private int m_isLevelScoresRequesting = 0;

    /// <summary>
    /// Column that holds the player's social id in both classes. It stays "fb" when the constructor
    /// gets no true flag.
    /// </summary>
    private string m_keyUserId = "fb";
    private const string KEY_USER_ID_GP = "gp";
    private const string KEY_USER_ID_FACEBOOK = "fb";
    private const string KEY_USER_ID_VKONTAKTE = "vk";

    public const string CLASS_NAME_USER_LEVEL = "GameData";
    public const string CLASS_NAME_USER_SCORES = "GameScores";

    public const string KEY_LAST_LEVEL = "lvl";
    public const string KEY_TOTAL_STARS = "stars";
    public const string KEY_LEVEL_DATE = "dt";
    public const string KEY_LEVEL = "l";

    /// <summary>
    /// Largest number of GameData rows that LoadLevels asks for.
    /// </summary>
    public const int LIMIT_FRIENDS = 30;

    /// <summary>
    /// Picks the id column by priority: GP wins over FB, and FB over VK, so (true, false, true)
    /// selects "gp". The constructor also starts UnityThreadExecutor, and the callbacks below queue
    /// their work through it.
    /// </summary>
    public DBParse(bool isFB, bool isVK, bool isGP)
    {
        if (isGP)
        {
            m_keyUserId = KEY_USER_ID_GP;
        }
        else if (isFB)
        {
            m_keyUserId = KEY_USER_ID_FACEBOOK;
        }
        else if (isVK)
        {
            m_keyUserId = KEY_USER_ID_VKONTAKTE;
        }

        UnityThreadExecutor.Init();
    }

    public bool isScoreUpdated
    {
        get { return m_isScoreUpdated == 1; }
    }

    public bool isScoreRequesting
    {
        get { return m_isScoresRequesting == 1; }
    }

    /// <summary>
    /// Stamps the current UTC time and the given level on the cached row and saves it. With no
    /// cached row it starts LoadMyObject instead, and this date and level are not stored anywhere.
    /// </summary>
    public void SaveDate(string socialId, int level)
    {
        if (socialId == null || socialId.Length == 0)
        {
            return;
        }

        if (m_myObject != null)
        {
            DateTime dt = DateTime.UtcNow;
            m_myObject[KEY_LEVEL_DATE] = dt;
            m_myObject[KEY_LEVEL] = level;
            // The outcome of the save is only logged; nothing in the game is updated from it.
            m_myObject.SaveAsync().ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                }
                else if (t.IsFaulted)
                {
                    var e = t.Exception;
                    UnityEngine.Debug.LogError("DBParse.SaveDate " + e);
                }
                else
                {
                    UnityEngine.Debug.Log("DBParse.SaveDate OK: "+ socialId + ", " + dt + ", " + level);
                }
            });
        }
        else
        {
            LoadMyObject(socialId);
        }
    }

    public void RemoveMyObject()
    {
        m_myObject = null;
    }

    /// <summary>
    /// Finds the player's GameData row. It returns at once for an empty id, while another load or
    /// create is running, or when the cached row already belongs to this id. A found row becomes
    /// the cache and is applied to the game if its level is ahead of the local one; when no row is
    /// found, CreateMyObject is called.
    /// </summary>
    public void LoadMyObject(string socialId)
    {
        UnityEngine.Debug.Log("DBParse.LoadMyObject socialId " + socialId);

        if (socialId == null || socialId.Length == 0 || m_isLongOpMyObject == 1)
        {
            return;
        }

        if (m_myObject != null && m_myObject.Get<string>(m_keyUserId) == socialId)
        {
            return;
        }

        // Clearing the cache first makes SaveDate and SaveLevel fall back to LoadMyObject until
        // the query ends, and the flag turns those calls away.
        m_myObject = null;
        Interlocked.Exchange(ref m_isLongOpMyObject, 1);
        ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_LEVEL).WhereEqualTo(m_keyUserId, socialId);
        query.FirstOrDefaultAsync().ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.LoadMyObject cancel");

                Interlocked.Exchange(ref m_isLongOpMyObject, 0);
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.LoadMyObject " + e);

                Interlocked.Exchange(ref m_isLongOpMyObject, 0);
            }
            else
            {
                UnityEngine.Debug.Log("DBParse.LoadMyObject SUCCESS");

                ParseObject myObject = t.Result;
                if (myObject != null)
                {
                    m_myObject = myObject;

                    // The two values are copied into locals here, so the queued delegate uses
                    // these ints rather than reading the row.
                    int lastPassedLevel = m_myObject.Get<int>(KEY_LAST_LEVEL);
                    int totalStars = m_myObject.Get<int>(KEY_TOTAL_STARS);

                    UnityEngine.Debug.Log("DBParse.LoadMyObject SUCCESS lastPassedLevel " + lastPassedLevel + ", totalStars " + totalStars);

                    Interlocked.Exchange(ref m_isLongOpMyObject, 0);

                    // Game state changes only inside this queued delegate, never in the
                    // continuation itself.
                    UnityThreadExecutor.instance.AddOnUpdate(delegate()
                    {
                        if (CommonSpace.instance.mapModel.isEditorMode)
                        {
                            return;
                        }

                        UnityEngine.Debug.Log("DBParse.LoadMyObject SUCCESS CommonSpace.instance.mapModel.GetPassedLevel() " + CommonSpace.instance.mapModel.GetPassedLevel());
                        // Server progress is adopted only when it is ahead. For example, remote 12
                        // over local 9 sets the backup to 12 and refreshes the board, the friends
                        // entry and, on the map screen, the map; remote 9 over local 12 changes
                        // nothing.
                        if (lastPassedLevel > CommonSpace.instance.mapModel.GetPassedLevel())
                        {
                            Backup.instance.passedLevel = lastPassedLevel;
                            Backup.instance.socialScoreForUpdate = -1;

                            CommonSpace.instance.mapModel.ValidateCurrentBoard();
                            UnityEngine.Debug.Log("DBParse.LoadMyObject SUCCESS ValidateCurrentBoard()");

                            CommonSpace.instance.friendsManager.UpdateMyPassedLevel(lastPassedLevel, totalStars);

                            if (MenuController.instance.isMapScreen)
                            {
                                UnityEngine.Debug.Log("DBParse.LoadMyObject SUCCESS MenuController.instance.UpdateMap()");
                                MenuController.instance.UpdateMap();
                            }
                        }
                    });
                }
                else
                {
                    // Cleared before calling CreateMyObject, because that method returns early
                    // while the flag is 1.
                    Interlocked.Exchange(ref m_isLongOpMyObject, 0);

                    CreateMyObject(socialId);
                }
            }
        });
    }

    /// <summary>
    /// Saves a fresh GameData row with the id, level 0 and 0 stars. The row is cached only after
    /// the save succeeds. Until then m_myObject stays null, so saves keep redirecting to
    /// LoadMyObject, which the flag turns away.
    /// </summary>
    private void CreateMyObject(string socialId)
    {
        UnityEngine.Debug.Log("DBParse.CreateMyObject socialId=" + socialId);

        if (socialId == null || socialId.Length == 0 || m_isLongOpMyObject == 1)
        {
            return;
        }

        Interlocked.Exchange(ref m_isLongOpMyObject, 1);

        m_myObject = null;
        ParseObject obj = new ParseObject(CLASS_NAME_USER_LEVEL);
        obj[m_keyUserId] = socialId;
        obj[KEY_LAST_LEVEL] = 0;
        obj[KEY_TOTAL_STARS] = 0;
        obj.SaveAsync().ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.CreateMyObject cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.CreateMyObject " + e);
            }
            else
            {
                UnityEngine.Debug.Log("DBParse.CreateMyObject SUCCESS");

                m_myObject = obj;
            }

            // Runs on every outcome, so a failed create can be tried again by the next load.
            Interlocked.Exchange(ref m_isLongOpMyObject, 0);
        });
    }

    /// <summary>
    /// Writes the last level and star total to the cached row, or starts LoadMyObject when there is
    /// none. A positive level below the stored one is not written: with 15 stored, level 10 only
    /// resets Backup.socialScoreForUpdate to -1. Level 0 and an equal level always pass the check.
    /// </summary>
    public void SaveLevel(string socialId, int level, int totalStars)
    {
        if (socialId == null || socialId.Length == 0)
        {
            return;
        }

        if (m_myObject != null)
        {
            if (level > 0 && m_myObject.Get<int>(KEY_LAST_LEVEL) > level)
            {
                UnityThreadExecutor.instance.AddOnUpdate(delegate()
                {
                    Backup.instance.socialScoreForUpdate = -1;
                });

                return;
            }

            // Marks an upload as pending before the row is changed; see isScoreUpdated.
            Interlocked.Exchange(ref m_isScoreUpdated, 0);

            m_myObject[KEY_LAST_LEVEL] = level;
            m_myObject[KEY_TOTAL_STARS] = totalStars;

            m_myObject.SaveAsync().ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                }
                else if (t.IsFaulted)
                {
                    var e = t.Exception;
                    UnityEngine.Debug.LogError("DBParse.SaveLevel " + e);
                }
                else
                {
                    UnityEngine.Debug.Log("DBParse.SaveLevel OK: " + socialId + ", " + level + ", " + totalStars);

                    UnityThreadExecutor.instance.AddOnUpdate(delegate()
                    {
                        Interlocked.Exchange(ref m_isScoreUpdated, 1);
                        Backup.instance.socialScoreForUpdate = -1;
                    });
                }
            });
        }
        else
        {
            LoadMyObject(socialId);
        }
    }

    /// <summary>
    /// Asks for friends' GameData rows whose id is in socialIds, highest level first and at most
    /// LIMIT_FRIENDS, then passes them to the manager as ScoreData. It returns when a request is
    /// already running or the list is empty.
    /// </summary>
    public void LoadLevels(IList<string> socialIds, FriendsManager socialConnect)
    {
        if (m_isScoresRequesting == 1 || socialIds.Count == 0)
        {
            return;
        }

        ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_LEVEL).WhereContainedIn(m_keyUserId, socialIds).OrderByDescending(KEY_LAST_LEVEL).Limit(LIMIT_FRIENDS);

        Interlocked.Exchange(ref m_isScoresRequesting, 1);
        query.FindAsync().ContinueWith(t =>
        {
            // Cleared first, so every outcome, cancel and failure included, frees the next
            // request.
            Interlocked.Exchange(ref m_isScoresRequesting, 0);
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.LoadLevels cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.LoadLevels " + e);
            }
            else
            {
                UnityThreadExecutor.instance.AddOnUpdate(delegate()
                {
                    // Results are dropped if the player logged out while the query ran.
                    if (socialConnect.isLoggedIn)
                    {
                        IEnumerable<ParseObject> results = t.Result;

                        IList<ScoreData> scores = new List<ScoreData>();
                        foreach (ParseObject res in results)
                        {
                            ScoreData score = new ScoreData(res.Get<string>(m_keyUserId),
                                                            res.Get<int>(KEY_LAST_LEVEL),
                                                            res.Get<int>(KEY_TOTAL_STARS));
                            scores.Add(score);
                        }

                        socialConnect.UpdateFriendsScores(scores);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uploads local level scores that are not yet marked as saved. Without a cached GameScores row
    /// it loads or creates one, and both paths call back into this method. With a cached row it
    /// first fetches the latest server copy, so only real improvements are written.
    /// </summary>
    public void UpdateLevelsScores(string socialId, LevelsRubySystem levelsStarsSystem)
    {
        UnityEngine.Debug.Log("1 UpdateLevelsScores " + socialId + ", " + m_isLongOpMyScores);
        if (socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1)
        {
            return;
        }

        IList<LevelScore> lst = levelsStarsSystem.FindSocialNotSaved();

        UnityEngine.Debug.Log("2 UpdateLevelsScores " + socialId + ", " + lst.Count);
        if (lst.Count == 0)
        {
            return;
        }

        if (m_myScoresObject != null)
        {
            Interlocked.Exchange(ref m_isLongOpMyScores, 1);
            m_myScoresObject.FetchAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Interlocked.Exchange(ref m_isLongOpMyScores, 0);

                    var e = t.Exception;
                    UnityEngine.Debug.LogError("DBParse.UpdateLevelsScores FetchAsync " + e);
                }
                else
                {
                    UnityEngine.Debug.Log("DBParse.UpdateLevelsScores FetchAsync SUCCESS");

                    bool isModified = false;
                    foreach (LevelScore levelScore in lst)
                    {
                        // Keys are "L" plus the level number, so level 7 is "L7". A value is
                        // written only when the key is missing or lower: server 1200 with local
                        // 1500 writes 1500, while local 900 leaves 1200.
                        string key = "L" + levelScore.levelNum;
                        if (!m_myScoresObject.ContainsKey(key) || m_myScoresObject.Get<int>(key) < levelScore.score)
                        {
                            m_myScoresObject[key] = levelScore.score;
                            isModified = true;
                        }
                    }

                    // Nothing is saved when the server already holds equal or better values; the
                    // guard is then released.
                    if (isModified)
                    {
                        m_myScoresObject.SaveAsync().ContinueWith(t1 =>
                        {
                            Interlocked.Exchange(ref m_isLongOpMyScores, 0);
                            if (t1.IsFaulted)
                            {
                                var e = t1.Exception;
                                UnityEngine.Debug.LogError("DBParse.UpdateLevelsScores SaveAsync " + e);
                            }
                            else
                            {
                                UnityEngine.Debug.Log("DBParse.UpdateLevelsScores SaveAsync SUCCESS");

                                // Local scores are marked saved and stored only after the server
                                // confirms the save.
                                UnityThreadExecutor.instance.AddOnUpdate(delegate()
                                {
                                    foreach (LevelScore levelScore in lst)
                                    {
                                        levelScore.SocialSaved();
                                    }

                                    levelsStarsSystem.SaveLevels();
                                });
                            } 
                        });
                    }
                    else
                    {
                        Interlocked.Exchange(ref m_isLongOpMyScores, 0);
                    }
                }
            });
        }
        else
        {
            LoadMyScoresObject(socialId, levelsStarsSystem);
        }
    }

    /// <summary>
    /// Finds the player's GameScores row. It returns for an empty id, a running operation, or a row
    /// already cached for the same id. Found or not, the next step is queued: UpdateLevelsScores
    /// with the cached row, or CreateMyScoresObject.
    /// </summary>
    public void LoadMyScoresObject(string socialId, LevelsRubySystem levelsStarsSystem)
    {
        if (socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1)
        {
            return;
        }

        if (m_myScoresObject != null && m_myScoresObject.Get<string>(m_keyUserId) == socialId)
        {
            return;
        }

        Interlocked.Exchange(ref m_isLongOpMyScores, 1);

        m_myScoresObject = null;
        ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_SCORES).WhereEqualTo(m_keyUserId, socialId);
        query.FirstOrDefaultAsync().ContinueWith(t =>
        {
            // Released before the next step is queued, because both follow-up methods return early
            // while it is 1.
            Interlocked.Exchange(ref m_isLongOpMyScores, 0);

            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.LoadMyScoresObject cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.LoadMyScoresObject " + e);
            }
            else
            {
                UnityEngine.Debug.Log("DBParse.LoadMyScoresObject SUCCESS");

                ParseObject myScoresObject = t.Result;
                if (myScoresObject != null)
                {
                    m_myScoresObject = myScoresObject;

                    UnityThreadExecutor.instance.AddOnUpdate(delegate()
                    {
                        UpdateLevelsScores(socialId, levelsStarsSystem);
                    });
                }
                else
                {
                    UnityThreadExecutor.instance.AddOnUpdate(delegate()
                    {
                        CreateMyScoresObject(socialId, levelsStarsSystem);
                    });
                }
            }
        });
    }

    /// <summary>
    /// Creates an empty GameScores row holding only the id. Every local score is first marked not
    /// saved, so the UpdateLevelsScores call queued after a successful save uploads the full
    /// history to the new row.
    /// </summary>
    private void CreateMyScoresObject(string socialId, LevelsRubySystem levelsStarsSystem)
    {
        UnityEngine.Debug.Log("DBParse.CreateMyScoresObject socialId=" + socialId);

        if (socialId == null || socialId.Length == 0 || m_isLongOpMyScores == 1)
        {
            return;
        }

        Interlocked.Exchange(ref m_isLongOpMyScores, 1);

        levelsStarsSystem.MakeAllNotSaved();

        m_myScoresObject = null;
        ParseObject obj = new ParseObject(CLASS_NAME_USER_SCORES);
        obj[m_keyUserId] = socialId;
        obj.SaveAsync().ContinueWith(t =>
        {
            // Released before UpdateLevelsScores is queued, because that method checks it.
            Interlocked.Exchange(ref m_isLongOpMyScores, 0);
            
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.CreateMyScoresObject cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.CreateMyScoresObject " + e);
            }
            else
            {
                UnityEngine.Debug.Log("DBParse.CreateMyScoresObject SUCCESS");

                m_myScoresObject = obj;

                UnityThreadExecutor.instance.AddOnUpdate(delegate()
                {
                    UpdateLevelsScores(socialId, levelsStarsSystem);
                });
            }
        });
    }

    /// <summary>
    /// Loads the best scores for one level among the given friends: only rows that have the
    /// "L"+level field, highest first, at most four. An empty id list still reports an empty result
    /// to the manager, so the manager gets a call for this level without a query.
    /// </summary>
    public void LoadLevelScores(int level, IList<string> socialIds, FriendsManager socialConnect)
    {
        UnityEngine.Debug.Log("1 DBParse.LoadLevelScores socialIds=" + Helper.ToString(socialIds) + ", m_isLevelScoresRequesting =" + m_isLevelScoresRequesting);
        if (m_isLevelScoresRequesting == 1)
        {
            return;
        }

        UnityEngine.Debug.Log("2 DBParse.LoadLevelScores socialIds=" + Helper.ToString(socialIds));
        if (socialIds.Count == 0)
        {
            Interlocked.Exchange(ref m_isLevelScoresRequesting, 0);
            UnityThreadExecutor.instance.AddOnUpdate(delegate()
            {
                if (socialConnect.isLoggedIn)
                {
                    IList<LevelScoreData> results = new List<LevelScoreData>();

                    socialConnect.UpdateLevelFriendsScores(level, results);
                }
            });

            return;
        }

        const int LIMIT = 4;
        string FIELD = "L" + level;
        ParseQuery<ParseObject> query = ParseObject.GetQuery(CLASS_NAME_USER_SCORES).WhereContainedIn(m_keyUserId, socialIds).WhereExists(FIELD).OrderByDescending(FIELD).Limit(LIMIT);

        Interlocked.Exchange(ref m_isLevelScoresRequesting, 1);
        query.FindAsync().ContinueWith(t =>
        {
            // Cleared before the outcome is checked, so cancel and failure free the next request.
            Interlocked.Exchange(ref m_isLevelScoresRequesting, 0);
            if (t.IsCanceled)
            {
                UnityEngine.Debug.Log("DBParse.LoadLevelScores cancel");
            }
            else if (t.IsFaulted)
            {
                var e = t.Exception;
                UnityEngine.Debug.LogError("DBParse.LoadLevelScores " + e);
            }
            else
            {
                UnityThreadExecutor.instance.AddOnUpdate(delegate()
                {
                    if (socialConnect.isLoggedIn)
                    {
                        IEnumerable<ParseObject> results = t.Result;

                        IList<LevelScoreData> levelScores = new List<LevelScoreData>();
                        foreach (ParseObject res in results)
                        {
                            // FIELD is captured from the enclosing call, so each row is read at
                            // the level that was queried.
                            LevelScoreData score = new LevelScoreData(res.Get<string>(m_keyUserId),
                                                                      res.Get<int>(FIELD));

                            levelScores.Add(score);

                            UnityEngine.Debug.Log("DBParse.LoadLevelScores OK: " + score.ToString());
                        }

                        socialConnect.UpdateLevelFriendsScores(level, levelScores);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Removes every "L" field from the cached scores row and saves it without waiting for the
    /// result; the lowercase id column is kept. The loop runs over a copied key list, so removing
    /// fields does not change the collection being walked.
    /// </summary>
    public void ResetPassedScores()
    {
        if (m_myScoresObject != null)
        {
            IList<string> keys = new List<string>(m_myScoresObject.Keys);
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                string key = keys[i];
                if (key.StartsWith("L"))
                {
                    m_myScoresObject.Remove(key);
                }
            }
            m_myScoresObject.SaveAsync();
        }
    }
}
