/*
 * Keeps the player's lives count and regrows one life at a time after a level-dependent interval,
 * up to a cap that is normally 5. Awake restores the state through Backup.instance and catches up
 * on time that passed. A coroutine then runs every second to add a grown life, start the next one
 * and raise LivesChanged. m_newLifeDate marks a pending life, with DateTime.MinValue meaning none.
 * Entering a level lowers the cap along with the lives so the spent life does not regrow, and
 * ReturnLifeLimit raises it again. Each change is saved and reported as a LivesSystemEvent
 * snapshot, with life notifications scheduled or cancelled through
 * CommonSpace.instance.notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snapshot given to subscribers; secondsLast is Int32.MaxValue when no life is growing and can be
/// zero or negative once a life is overdue.
/// </summary>
public struct LivesSystemEvent {
	public int  lives;
	public int  added;
	public int  level;
	public int  intervalSec;
	public bool isGrowing;
	public int  secondsLast;

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current <see cref="LivesSystemEvent"/>.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents the current <see cref="LivesSystemEvent"/>.</returns>
	public override string ToString() {
		return string.Format("[LivesSystemEvent: lives={0}, added={1}, level={2}, intervalSec={3}, isGrowing={4}, secondsLast={5}]", 
		                     lives, added, level, intervalSec, isGrowing, secondsLast);
	}
}

public class LivesSystem : MonoBehaviour {

    private const float UPDATE_INTERVAL_SEC = 1f;   // секунды

    public delegate void LivesChangedEventHandler(LivesSystemEvent e);
    public delegate void LivesAddedEventHandler(LivesSystemEvent e);
    public event LivesChangedEventHandler LivesChanged;
    public event LivesAddedEventHandler LivesAdded;

    private LifeGrowIntervalTable m_table;

    // сервр + локал
    private int m_maxGrowingLives = 5;
    private int m_lives;
    /// <summary>
    /// UTC time the growing life is due; DateTime.MinValue means nothing is growing, which
    /// lifeIsGrowing, canGrowNewLife and GetSecToNewLife all test.
    /// </summary>
    private DateTime m_newLifeDate = DateTime.MinValue;

    // сервер
    private int m_level = 1;
    /// <summary>
    /// Spacing used for the current growth, in seconds; it is 0 on first run and after RemoveLives,
    /// which AddLivesAfterInterval reads as having no source of lives.
    /// </summary>
    private int m_newLifeGrowIntervalSec;

    private bool    m_isLoaded;

    #region public
    //-------------------------------------------------------------------------
    private void Awake() {
        Init();
    }

    //-------------------------------------------------------------------------
    // Приложение ушло в бэкграунд/вернулось из него
    //-------------------------------------------------------------------------
    private void OnApplicationPause(bool pauseStatus) {
        // Only the return from background acts: lives that grew while away are added at once.
        if (pauseStatus) {
            // уходит в бэкграунд
        } else {
            // приложение возвращается из бэкграунда
            AddLivesAfterInterval();
        }
    }

    //-------------------------------------------------------------------------
    public LivesSystemEvent GetLivesSystemEvent() {
        return CreateLivesSystemEvent();
    }

    //-------------------------------------------------------------------------
    public bool isLoaded {
        get {
            return m_isLoaded;
        }
    }

    //-------------------------------------------------------------------------
    // Количество жизней
    //-------------------------------------------------------------------------
    public int lives {
        get {
            return m_lives;
        }
    }

    //-------------------------------------------------------------------------
    // Интервал добавления новой жизни (в секундах)
    //-------------------------------------------------------------------------
    public int newLifeGrowIntervalSec {
        get {
            return m_newLifeGrowIntervalSec;
        }
    }

    //-------------------------------------------------------------------------
    // можно ли добавлять/расти жизнь?
    //-------------------------------------------------------------------------
    public bool canGrowNewLife {
        get {
            // Growth starts only below the cap and only when no life is already pending.
            return (m_lives < m_maxGrowingLives) && (m_newLifeDate == DateTime.MinValue);
        }
    }

    //-------------------------------------------------------------------------
    // Выросла ли живзнь?
    //-------------------------------------------------------------------------
	public bool lifeIsGrowing {
		get {
			return (m_newLifeDate != DateTime.MinValue);
		}
	}

    //-------------------------------------------------------------------------
    // можно ли добавлять новую жизнь (подаренную или купленную)
    //-------------------------------------------------------------------------
    public bool canAddPresentedLife {
        get {
            // Unlike canGrowNewLife, this ignores whether a life is already growing.
            return (m_lives < m_maxGrowingLives);
        }
    }

    //-------------------------------------------------------------------------
    // Получить количество оставшихся секунд до появления новой жизни
    //-------------------------------------------------------------------------
    public int GetSecToNewLife() {
        if (m_newLifeDate == DateTime.MinValue) {
		    // The sentinel tells callers nothing is growing, so they compare against
		    // Int32.MaxValue before scheduling a notification.
		    return Int32.MaxValue;
        }
        // Cast truncates toward zero, and an overdue date gives 0 or less, which AddGrownLife
        // treats as ready.
        return (int)(m_newLifeDate - DateTime.UtcNow).TotalSeconds;
    }

    //-------------------------------------------------------------------------
    // Временно потерять (во время игры) жизнь при входе в уровень.
    // Окончательное решение по сохранению жизни будет принято, когда завершим игру или вернемся на карту.
    //-------------------------------------------------------------------------
    public void LooseLifeTemporary() {
        // Lowering the cap together with the count keeps lives at the cap, so canGrowNewLife stays
        // false during play; e.g. 5 of 5 becomes 4 of 4.
        if (m_lives > 0) {
            --m_maxGrowingLives;
            --m_lives;
            Save();
            OnLivesChanged();
        }
    }

    //-------------------------------------------------------------------------
    // Если все жизни потеряны, очищается информация об интервале добавления новых жизней.
    // Если жизни не были потеряны или жизнь была подарена (или куплена), то вернуть максимальное кол-во растущих жизней
    //-------------------------------------------------------------------------
    public void ReturnLifeLimit(bool withLife) {
        // The cap returns to 5; with withLife the spent life comes back, e.g. 4 becomes 5,
        // otherwise the loss stands and growth can start on the next tick.
        m_maxGrowingLives = 5;
        if (withLife) {
            ++m_lives;
            Save();
        }
        OnLivesChanged();
        if (!withLife) {
            // When the loss stands, a notification is scheduled only if a life is already growing.
            int secToNewLife = GetSecToNewLife();
			if(secToNewLife < Int32.MaxValue) {
			    CommonSpace.instance.notifications.ScheduleLife(m_lives, secToNewLife);
			}
        }
    }

    //-------------------------------------------------------------------------
    // Добавить выросшую жизнь
    //-------------------------------------------------------------------------
    public void AddGrownLife(bool isFireEvent) {
        // Acts only once a pending life is due; the notification is cancelled and the date cleared
        // first, so the coroutine starts a new growth on its next tick.
        if ((m_newLifeDate != DateTime.MinValue) && (GetSecToNewLife() <= 0)) {
            CommonSpace.instance.notifications.CancelLife();
            m_newLifeDate = DateTime.MinValue;
            // If the cap was lowered meanwhile, the grown life is dropped instead of going over
            // the cap.
            if (m_lives >= m_maxGrowingLives) {
                Save();
                if (isFireEvent) {
                    OnLivesChanged();
                }
                return;
            }
            ++m_lives;
            Save();
            if (isFireEvent) {
                OnLivesChanged();
            }
            OnLivesAdded(1);
        }
    }

    //-------------------------------------------------------------------------
    // Добавили жизни (подарок)
    // Вернуть кол-во добавленных жизней
    //-------------------------------------------------------------------------
    public int AddPresentedLife(int count) {
        int added = 0;
        // Stops at the cap: with 3 lives and count 5, only 2 are added and 2 is returned.
        while (count-- > 0) {
            if (!canAddPresentedLife) {
                break;
            }
            ++m_lives;
            ++added;
        }
        if (added > 0) {
            CommonSpace.instance.notifications.CancelLife();
            Save();
            OnLivesChanged();
            OnLivesAdded(added);
        }
        return added;
    }

    //-------------------------------------------------------------------------
    // Добавили жизни (куплены)
    //-------------------------------------------------------------------------
    public int AddBoughtLife(int count) {
        // Adds the full count without checking the cap, so lives can go past 5; canGrowNewLife
        // then stays false until they fall below it.
        m_lives += count;
        CommonSpace.instance.notifications.CancelLife();
        Save();
        OnLivesChanged();
        OnLivesAdded(count);
        return count;
    }

    //-------------------------------------------------------------------------
    // Удалить все жизни
    //-------------------------------------------------------------------------
    public void RemoveLives(bool save) {
        m_lives        = 0;
        // Clearing the interval as well means a later AddLivesAfterInterval sees no lives and no
        // interval and grants 5 lives, which Reset depends on.
        m_newLifeGrowIntervalSec = 0;
        m_newLifeDate  = DateTime.MinValue;
        if (save) {
            Save();
        }
        OnLivesChanged();
    }

    //-------------------------------------------------------------------------
    // Reset game
    //-------------------------------------------------------------------------
    public void Reset() {
        RemoveLives(false);
        m_level = 1;
        AddLivesAfterInterval();
    }
    #endregion

    #region private
    //-------------------------------------------------------------------------
    // Инициализация.
    // Данные с сервера/окружения  должны приходить после регистрации пользователя - наверно.
    //-------------------------------------------------------------------------
    private void Init() {
        // Order matters: the table must exist before any growth starts, saved state must be loaded
        // before catching up on elapsed time, and only then does the per-second loop begin.
        LoadLiveGrowIntervalTable();
        Load();
        AddLivesAfterInterval();
        StartCoroutine(UpdateLives());

        int secToNewLife = GetSecToNewLife();
		if(secToNewLife < Int32.MaxValue) {
		    CommonSpace.instance.notifications.ScheduleLife(m_lives, secToNewLife);
		}
    }

    //-------------------------------------------------------------------------
    // Обновление состояния жизней
    //-------------------------------------------------------------------------
    private IEnumerator UpdateLives() {
        // LivesChanged fires every second regardless, so subscribers get a fresh secondsLast on
        // each tick; the two calls pass false so they do not fire it a second time.
        while (true) {
            AddGrownLife(false); // только если появилась новая жизнь обновить индикаторы
            StartGrowNewLife(false); // если время жизни закончилось - начать растить новую
            OnLivesChanged();
            yield return new WaitForSeconds(UPDATE_INTERVAL_SEC);
        }
    }

    //-------------------------------------------------------------------------
    // Начать выращивание новой жизни.
    // isFireEvent - генерировать ли событие LivesChanged
    //-------------------------------------------------------------------------
    private void StartGrowNewLife(bool isFireEvent) {
        if (!canGrowNewLife) {
            return;
        }
        if (!CommonSpace.instance.mapModel.isInitialized) {
            return; // нужно подождать, когда будет установ уровень с сервера/окружения
        }
		// The interval is fixed from the level at the moment growth starts and kept for later
		// catch-up.
		m_newLifeGrowIntervalSec = GetNewLiveGrowIntervalSec(GetCurrentLevel());
		DateTime now = DateTime.UtcNow;
        m_newLifeDate = now.AddSeconds(m_newLifeGrowIntervalSec);
		Save();
        if (isFireEvent) {
            OnLivesChanged();
        }
    }

    //-------------------------------------------------------------------------
    // Возвращает текущий уровень
    //-------------------------------------------------------------------------
    private int GetCurrentLevel() {
        var mapModel = CommonSpace.instance.mapModel;
        // In editor mode the last stored level is kept instead of the map's current level.
        if (!mapModel.isEditorMode) {
            m_level = mapModel.GetCurrentLevelNum();
        }
        return m_level;
    }

    //-------------------------------------------------------------------------
    // Возвращает интервал для новой жизни в секундах
    //-------------------------------------------------------------------------
    private int GetNewLiveGrowIntervalSec(int level) {
        return m_table.GetIntervalSec(level);
    }

    //-------------------------------------------------------------------------
    // Добавить жизни в зависимости от дельты времени, прошедшего после помещения игры в бэкграунд;
    // делается при (re)инициализации и при возобновлении игры
    //-------------------------------------------------------------------------
    private void AddLivesAfterInterval() {
        if (m_lives == 0 && m_newLifeGrowIntervalSec <= 0) { // нет жизней и неоткуда их взять - ДАРИМ!
            m_lives = 5;
            m_level = 1;
            Save();
            OnLivesChanged();
            return;
        }
        // Nothing to catch up at the cap or without an interval, but subscribers are still
        // refreshed.
        if ((m_lives >= m_maxGrowingLives) || (m_newLifeGrowIntervalSec <= 0)) {
            OnLivesChanged();
            return;
        }
        DateTime now = DateTime.UtcNow;
		// A pending life that is not yet due returns without saving or firing an event.
		if( now < m_newLifeDate ) {
			return;
		}
        // Adds one life per elapsed interval, counting from the due date: with cap 5, 2 lives, a
        // 300 s interval and a due date 7 minutes ago, lives are added for -7 and -2 minutes,
        // leaving 4 lives with the next one due in 3 minutes.
        int lost = m_maxGrowingLives - m_lives;
        for (int i = 0; i < lost; ++i) {
			if( m_newLifeDate < now ) {
                ++m_lives;
                // Reaching the cap clears the date so canGrowNewLife can start a new growth later.
                if (m_lives == m_maxGrowingLives) {
                    m_newLifeDate = DateTime.MinValue;
                } else {
                    m_newLifeDate = m_newLifeDate.AddSeconds(m_newLifeGrowIntervalSec);
                }
            } else {
                break;
            }
        }
        Save();
        OnLivesChanged(); // обновить текущий индикатор
    }

    //-------------------------------------------------------------------------
    private void OnLivesChanged() {
        if (LivesChanged != null) {
            var e = CreateLivesSystemEvent();
            LivesChanged(e);
        }
    }

    //-------------------------------------------------------------------------
    private void OnLivesAdded(int added) {
        if (LivesAdded != null) {
            var e = CreateLivesSystemEvent();
			e.added = added;
            LivesAdded(e);
        }
    }

    //-------------------------------------------------------------------------
    private LivesSystemEvent CreateLivesSystemEvent() {
        // added stays 0 unless OnLivesAdded overwrites it.
        var e = new LivesSystemEvent();
        e.added = 0;
        e.lives = m_lives;
        e.intervalSec = m_newLifeGrowIntervalSec;
		e.level = m_level;
        e.isGrowing = lifeIsGrowing;
        e.secondsLast = GetSecToNewLife();
        return e;
    }

    #region save/load
    //-------------------------------------------------------------------------
    private void LoadLiveGrowIntervalTable() {
        m_table = new LifeGrowIntervalTable();
        m_table.Load();
    }

    //-------------------------------------------------------------------------
    private void Save() {
		// The keys must match the ones Load reads back.
		IDictionary<string, object> dict = new Dictionary<string, object>() {
			{ "l", m_lives },
			{ "i", m_newLifeGrowIntervalSec },
			{ "d", m_newLifeDate },
			{ "lvl", m_level }
		};
        var backupData = new PersistentData(dict);
		Backup.instance.SaveLives(backupData);
    }

    //-------------------------------------------------------------------------
    private void Load() {
        PersistentData data = Backup.instance.LoadLives();
		// Without saved data every field keeps its default (0 lives, no interval), so the
		// following AddLivesAfterInterval grants 5 lives.
		if (data != null) {
            m_lives = Helper.ToInt(data.dict["l"]);
            m_newLifeGrowIntervalSec = Helper.ToInt(data.dict["i"]);
            m_newLifeDate = DateTime.Parse(data.dict["d"].ToString());
            m_level = Helper.ToInt(data.dict["lvl"]);
        }
        // Set even when nothing was saved, since loading has finished either way.
        m_isLoaded = true;
    }
    #endregion
    #endregion
}
