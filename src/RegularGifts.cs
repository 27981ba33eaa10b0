/*
 * Runs a schedule of timed gifts. Each step waits PERIODS_IN_HOURS[index] hours, then shows a
 * dialog whose close grants GIFT_COUNT of a random item and starts the next step. The index and
 * due time are persisted through Backup and reloaded on Start, and past the last step m_isNoGift
 * stops further gifts. Alongside this, a local notification is kept for the due time and moved
 * into a daily local-time window. An Invoke timer that calls ResetNotification re-arms it
 * NEXT_NOTIFICATION_AFTER_MIN minutes later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RegularGifts : MonoBehaviour
{
    private const string KEY_SCHEDULE_INDEX = "i";
    private const string KEY_SCHEDULE_TIME = "t";
    private const int GIFT_COUNT = 3;
     
    private readonly TimeSpan m_notificationTimeMin = new TimeSpan(16, 0,0);
    private readonly TimeSpan m_notificationTimeMax = new TimeSpan(22, 0, 0);
    private const int NEXT_NOTIFICATION_AFTER_MIN = 60;

    private int m_giftIndex;    
    private DateTime m_giftTime;
    private DateTime m_notificationTime;
    private bool m_isNoGift;
    private bool m_isInitialized;
        
    private void Awake()
    {
        StopNotification();
    }

    private void Start()
    {
        Load();       
        TryPresentRegularGift();
    }

    public void Reset()
    {
        m_isNoGift = true;
        Backup.instance.Remove("REGULAR_GIFTS");
        StopNotification();
        Load();
    }

    public void TryPresentRegularGift()
    {    
        if (m_isInitialized)
        {
            if (m_isNoGift)
            {
                return;
            }
            // Once the due time has passed, the dialog opens on every call until it is closed. The
            // pending notice is cancelled first because the gift is being presented now.
            if (DateTime.UtcNow >= m_giftTime)
            {
                StopNotification();
                ShowGiftDialog();                
            }
        }
    }

    private static int[] PERIODS_IN_HOURS = new int[] { 4, 8, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 
                                                  12, 12, 12, 12, 12, 12 };
    private void StopNotification()
    {
        CancelInvoke("ResetNotification");
        CommonSpace.instance.notifications.CancelRegularGift();
    }

    private void StartNotification()
    {    
        // Nothing is scheduled when the target is less than ten seconds away or already past.
        if ((m_notificationTime - DateTime.UtcNow).TotalSeconds < 10)
        {
            return;
        }
        // The time is moved into the window before the delay is computed. The same delay drives
        // both the notification and the ResetNotification timer.
        CorrectNotificationTime();
        int periodForNew = (int)(m_notificationTime - DateTime.UtcNow).TotalSeconds;       
        CommonSpace.instance.notifications.ScheduleRegularGift(periodForNew);
        Invoke("ResetNotification", periodForNew);
    }

    private void ResetNotification()
    {    
        CommonSpace.instance.notifications.CancelRegularGift();
        m_notificationTime = DateTime.UtcNow.AddMinutes(NEXT_NOTIFICATION_AFTER_MIN);
        StartNotification();
        ShowGiftInfo();
    }

    private void CorrectNotificationTime()
    {    
        // Works on the local calendar day. A time before 16:00 moves to 16:00 that day, a time
        // after 22:00 moves to 16:00 the next day, and times inside the window stay.
        DateTime utcTime = m_notificationTime.ToLocalTime();
        DateTime timeMin = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, 0, 0, 0, DateTimeKind.Local) + m_notificationTimeMin;
        DateTime timeMax = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, 0, 0, 0, DateTimeKind.Local) + m_notificationTimeMax;        
        if (utcTime < timeMin)
        {
            m_notificationTime = timeMin.ToUniversalTime();
        }
        else if (utcTime > timeMax)
        {
            m_notificationTime = timeMin.ToUniversalTime().AddDays(1);
        }        
    }

    private long GetStartTimeTicks()
    {    
        return (new DateTime(2014, 01, 01, 0, 0, 0, DateTimeKind.Utc)).Ticks;
    }

    private void Save()
    {
        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict[KEY_SCHEDULE_INDEX] = m_giftIndex;
        // The due time is stored as ticks since the start of 2014 UTC, and Load adds the same base
        // back.
        dict[KEY_SCHEDULE_TIME] = m_giftTime.Ticks - GetStartTimeTicks();
        Backup.instance.SaveRegularGifts(new PersistentData(dict));
    }

    private void Load()
    {
        PersistentData data = Backup.instance.LoadRegularGifts();
        if (data == null || data.dict == null)
        {
            m_giftIndex = -1;
            StartNextGift();
        }
        else
        {
            m_giftIndex = Helper.ToInt(data.dict[KEY_SCHEDULE_INDEX]);
            // An index past the table means the schedule has ended.
            if (m_giftIndex >= PERIODS_IN_HOURS.Length)
            {
                m_isNoGift = true;
            }
            else
            {                
                long timeTicks = 0;
                try
                {
                    // A stored value that is not a boxed long leaves the offset at zero. The due
                    // time then becomes the start of 2014, which is already past.
                    timeTicks = (long) data.dict[KEY_SCHEDULE_TIME];
                }
                catch
                {                    
                }
                m_giftTime = new DateTime(GetStartTimeTicks() + timeTicks, DateTimeKind.Utc);

                // on time back - timeToGift more than must be
                DateTime timeToGift = DateTime.UtcNow.AddHours(PERIODS_IN_HOURS[m_giftIndex]);
                // If the device clock moved back, the saved due time can lie more than a full
                // period ahead. It is then pulled in to now plus this step's period and saved.
                if (m_giftTime > timeToGift)
                {
                    m_giftTime = timeToGift;
                    Save();
                }
                m_notificationTime = m_giftTime;
                StartNotification();
                ShowGiftInfo();
            }
        }
        m_isInitialized = true;            
    }
    
    private void StartNextGift()
    {
        // The index is -1 after a load with no saved data, so the first step uses index 0, a
        // 4-hour wait.
        m_giftIndex++;
        if (m_giftIndex < PERIODS_IN_HOURS.Length)
        {            
            m_giftTime = DateTime.UtcNow.AddHours(PERIODS_IN_HOURS[m_giftIndex]);
            m_notificationTime = m_giftTime;    
            Save();
            StartNotification();
            ShowGiftInfo();
        }
        else
        {
            m_isNoGift = true;   
        }
        Save();
    }

    private void ShowGiftDialog()
    {
        InventoryType gift = CommonSpace.instance.gameController.GetRandomGiftInventory();
        DFRegularGift dfRegularGift = MenuController.instance.dfRegularGift.GetComponent<DFRegularGift>();
        // The dialog shows index+1 as its number. The grant and the move to the next step happen
        // only when the dialog closes.
        dfRegularGift.Init(gift, m_giftIndex + 1, () =>
        {
            Inventory.instance.AddAndSave(gift, GIFT_COUNT, true);
            StartNextGift();
        });
        MenuController.instance.dfRegularGift.Show();
    }

    private void ShowGiftInfo()
    {
        MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>()
                      .ShowRegGift(m_giftIndex + 1, m_giftTime.ToLocalTime(), m_notificationTime.ToLocalTime());            
    }

}
