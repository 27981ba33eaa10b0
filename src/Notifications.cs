/*
 * Schedules and cancels three kinds of local notification (life, gift and regular gift) through
 * ELANNotification, with one pending per kind. Each schedule takes a fresh id from a counter in
 * Backup and stores it as that kind's saved id, so cancelling still finds it after a restart. Two
 * in-memory maps track, per kind, the id scheduled in this session and the last id cancelled. A
 * kind whose scheduled id is nonzero is not scheduled again until CancelForType clears it. The
 * constructor cancels any life notification left pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Notifications
{
    private const string ACTIVITY = "com.unity3d.player.UnityPlayerNativeActivity";

    private const string LIFE_MESSAGE = "You got one life!";
    private const string LIFE_TITLE = "Color Smash Story";
    private const string GIFT_MESSAGE = "You got a gift from your friend!";
    private const string GIFT_TITLE = "Color Smash Story";
    private const string REGULAR_GIFT_MESSAGE = "You got a gift!";
    private const string REGULAR_GIFT_TITLE = "Color Smash Story";
    private IDictionary<LocalNotificationType, int> m_cancelledTypeIdDict;
    private IDictionary<LocalNotificationType, int> m_scheduledTypeIdDict;

	public Notifications()
    {
        Init();
        CancelLife();
    }

    public void ScheduleLife(int livesExist, int periodForNew)
    {
        Debug.Log("call ScheduleLife livesExist = " + livesExist + " period = " + periodForNew);
        // A life notice is scheduled only when no lives remain and none is pending. It fires five
        // seconds after the refill period, so a period of 600 gives 605 seconds.
        if (livesExist == 0 && m_scheduledTypeIdDict[LocalNotificationType.Life] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.Life);
            m_scheduledTypeIdDict[LocalNotificationType.Life] = id;
            Send(id, LIFE_TITLE, LIFE_MESSAGE, periodForNew + 5);
            Debug.Log("ScheduleLife id = " + id);            
        }
    }

    public void ScheduleGift(int periodForNew)
    {
        if (m_scheduledTypeIdDict[LocalNotificationType.Gift] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.Gift);
            m_scheduledTypeIdDict[LocalNotificationType.Gift] = id;
            Send(id, GIFT_TITLE, GIFT_MESSAGE, periodForNew);
            Debug.Log("ScheduleGift id = " + id);
        }
    }

    public void ScheduleRegularGift(int periodForNew)
    {
        if (m_scheduledTypeIdDict[LocalNotificationType.RegularGift] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.RegularGift);
            m_scheduledTypeIdDict[LocalNotificationType.RegularGift] = id;
            // Regular gift notices fire ten seconds after the given period.
            Send(id, REGULAR_GIFT_TITLE, REGULAR_GIFT_MESSAGE, periodForNew + 10);
            Debug.Log("ScheduleRegularGift id = " + id);
        }
    }

    public void CancelLife()
    {
        CancelForType(LocalNotificationType.Life);
    }

    public void CancelGift()
    {
        CancelForType(LocalNotificationType.Gift);
    }

    public void CancelRegularGift()
    {
        CancelForType(LocalNotificationType.RegularGift);
    }

    /// <summary>
    /// Reads the persisted id, so it reports a notification saved in an earlier session even if
    /// this instance never scheduled one.
    /// </summary>
    public bool ExistsForType(LocalNotificationType type)
    {
        int id = GetSavedId(type);
        return id != 0;
    }

    private void Init()
    {
        if (m_cancelledTypeIdDict == null)
        {
            m_cancelledTypeIdDict = new Dictionary<LocalNotificationType, int>();
            m_scheduledTypeIdDict = new Dictionary<LocalNotificationType, int>();
            // Every enum value gets a zero entry up front, because the schedule and cancel methods
            // index the maps directly and would throw on a missing key.
            foreach (LocalNotificationType value in Enum.GetValues(typeof(LocalNotificationType)))
            {
                m_cancelledTypeIdDict[value] = 0;
                m_scheduledTypeIdDict[value] = 0;
            }
        }
    }

    private void CancelForType(LocalNotificationType notificationType)
    {
        int id = GetSavedId(notificationType);
        // Skips an id already cancelled in this session, so repeated cancels of the same saved id
        // reach the plugin only once. The scheduled slot is cleared only if it still holds this
        // id.
        if (id != 0 && id != m_cancelledTypeIdDict[notificationType])
        {
            m_cancelledTypeIdDict[notificationType] = id;            
            if (m_scheduledTypeIdDict[notificationType] == id)
            {
                m_scheduledTypeIdDict[notificationType] = 0;
            }
            Cancel(id);
            Debug.Log("Cancel id = " + id + " for type " + notificationType.ToString());
        }
    }

    private int GetSavedId(LocalNotificationType notificationType)
    {
        int id = 0;
        switch (notificationType)
        {
            case LocalNotificationType.Life:
                id = Backup.instance.notificationLifeId;
                break;
            case LocalNotificationType.Gift:
                id = Backup.instance.notificationGiftId;
                break;
            case LocalNotificationType.RegularGift:
                id = Backup.instance.notificationRegularGiftId;
                break;
        }
        // A type with no case above returns zero, which every caller reads as nothing saved.
        return id;
    }

    private int GetAndSaveNewId(LocalNotificationType notificationType)
    {
        int id = Backup.instance.notificationId;
        // The counter restarts when it has reached int.MaxValue or gone negative, so the next id
        // is 1. This keeps ids positive, leaving zero free to mean none.
        if (id == int.MaxValue || id < 0)
        {
            id = 0;
        }
        int newId = id + 1;
        Backup.instance.notificationId = newId;
        switch (notificationType)
        {
            case LocalNotificationType.Life:
                Backup.instance.notificationLifeId = newId;
                break;
            case LocalNotificationType.Gift:
                Backup.instance.notificationGiftId = newId;
                break;
            case LocalNotificationType.RegularGift:
                Backup.instance.notificationRegularGiftId = newId;
                break;
        }
        return newId;
    }

    private void Send(int id, string title, string message, int delaySec)
    {
        ELANNotification not = new ELANNotification();
        not.message = message;
        not.title = title;
        not.repetition = 0;
        not.delay = delaySec;
        not.useSound = true;
        not.useVibration = true;
        not.delayTypeTime = EnumTimeType.Second;
        not.ID = id;
        not.fullClassName = ACTIVITY;
        not.send();
    }

    private void Cancel(int id)
    {
        ELANNotification not = new ELANNotification();
        not.repetition = 0;
        not.ID = id;
        not.cancel();
    }
}
