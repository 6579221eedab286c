/*
 * Schedules up to three reminder notifications when the app is paused, and clears them when it
 * starts or resumes. Each reminder takes a random title and text from the inspector arrays,
 * translated through I2 localization, and is set for 24, 48 or 72 hours ahead. The manager is
 * fetched lazily and initialized again whenever it is missing or reports notifications disabled.
 */
using UnityEngine;
using System;
using UTNotifications;

public class LocalNotificationsManager : MonoBehaviour
{
    bool m_NotificationsEnabled;
	Manager m_Manager;

	[Header("Notification titles")]
	public string[] m_Title24;
	public string[] m_Title48;
	public string[] m_Title72;

	[Header("Notification descriptions")]
	public string[] m_Text24;
	public string[] m_Text48;
	public string[] m_Text72;

    // Use this for initialization
    void Start()
    {
        Init();

        ClearAll();

    }

    /// <summary>
    /// Get random string from string list.
    /// </summary>
    string GetRandomString(string[] strings)
    {
        var r = string.Empty;
        // A null or empty array yields an empty string, and a null entry is also turned into an
        // empty string. Random.Range with int bounds excludes the upper bound, so the index stays
        // inside the array.
        if(strings == null || strings.Length < 1) return r;

        r = strings[UnityEngine.Random.Range(0, strings.Length)];
        if (string.IsNullOrEmpty(r)) r = string.Empty;
        return r;

    }

    public void Init()
    {
        m_Manager = Manager.Instance;
        if (!!m_Manager)
        {
            var success = m_Manager.Initialize(false, 0, true);
            m_NotificationsEnabled = m_Manager.NotificationsEnabled();
        }
    }

    void SetupLocalNotifications()
    {
        var mgr = GetManager();
        if (!!mgr)
        {
            // The id goes up only when a notification is actually scheduled. For example, if the
            // 24-hour text is empty, the 48-hour notification gets id 1.
            var count = 1;

            var message = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Text24));
            var subject = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Title24));

            if (!string.IsNullOrEmpty(message))
                mgr.ScheduleNotification(DateTime.Now.AddHours(24), subject, message, 24, null, null, count++);


            message = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Text48));
            subject = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Title48));

            if (!string.IsNullOrEmpty(message))
                mgr.ScheduleNotification(DateTime.Now.AddHours(48), subject, message, 48, null, null, count++);


            message = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Text72));
            subject = I2.Loc.LocalizationManager.GetTermTranslation(GetRandomString(m_Title72));

            if (!string.IsNullOrEmpty(message))
                mgr.ScheduleNotification(DateTime.Now.AddHours(72), subject, message, 72, null, null, count++);
        }
    }

    
    Manager GetManager()
    {
        // Init runs again on every call while notifications are reported disabled. ClearAll calls
        // this four times, so it may initialize up to four times.
        if (!m_Manager || !m_NotificationsEnabled)
        {
            Init();
        }

        return m_Manager;
    }
    void ClearAll()
    {

        if (!!GetManager())
        {
            GetManager().CancelAllNotifications();
            GetManager().HideAllNotifications();
            GetManager().SetBadge(0);
        }
    }
    /// <summary>
    /// Pausing schedules the reminders. Resuming cancels and hides them and sets the badge back to
    /// zero.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
            SetupLocalNotifications();
        else
        {
            ClearAll();
        }
    }
}
