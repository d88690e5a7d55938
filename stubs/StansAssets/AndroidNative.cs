// Stand-in for Stan's Assets' Android native pop-ups, local notifications and store link
// (AndroidDialog, AndroidMessage, AndroidRateUsPopUp, AndroidNotificationManager, AndroidNative).
// Not a rebuild: nothing is shown. A pop-up is logged and answers CLOSED (dismissed) on the next
// frame; notifications are only kept in memory until cancelled.
using System;
using System.Collections.Generic;
using SA.Common.Util;
using UnityEngine;

/// <summary>
/// Each pop-up logs its title and message when it is built, then queues one CLOSED answer for the
/// next frame through FrameAnswers. The handler is looked up only when that answer runs, so
/// handlers added right after Create still get it. The button texts and url given to Create are
/// ignored. Notifications only collect in a list, and cancelling empties it.
/// </summary>
public enum AndroidDialogResult
{
    RATED,
    DECLINED,
    CLOSED
}

public abstract class AndroidPopUp
{
    public event Action<AndroidDialogResult> ActionComplete;

    protected AndroidPopUp(string title, string message)
    {
        Debug.LogFormat("{0} (stand-in): '{1}' / '{2}' dismissed.", GetType().Name, title, message);
        FrameAnswers.Next(() =>
        {
            if (ActionComplete != null)
                ActionComplete(AndroidDialogResult.CLOSED);
        });
    }
}

public class AndroidDialog : AndroidPopUp
{
    private AndroidDialog(string title, string message) : base(title, message)
    {
    }

    public static AndroidDialog Create(string title, string message, string yes, string no)
    {
        return new AndroidDialog(title, message);
    }
}

public class AndroidMessage : AndroidPopUp
{
    private AndroidMessage(string title, string message) : base(title, message)
    {
    }

    public static AndroidMessage Create(string title, string message, string ok)
    {
        return new AndroidMessage(title, message);
    }
}

public class AndroidRateUsPopUp : AndroidPopUp
{
    private AndroidRateUsPopUp(string title, string message) : base(title, message)
    {
    }

    public static AndroidRateUsPopUp Create(string title, string message, string url, string yes, string later, string no)
    {
        return new AndroidRateUsPopUp(title, message);
    }
}

public static class AndroidNative
{
    public static void OpenAppInStore(string bundleId)
    {
        Debug.Log("AndroidNative (stand-in): no store to open for '" + bundleId + "'.");
    }
}

public class AndroidNotificationBuilder
{
    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        Id = id;
        Title = title;
        Message = message;
        Time = time;
    }

    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    /// <summary>
    /// Seconds from now.
    /// </summary>
    public int Time { get; private set; }
}

public class AndroidNotificationManager
{
    private static readonly AndroidNotificationManager _instance = new AndroidNotificationManager();

    private readonly List<AndroidNotificationBuilder> _scheduled = new List<AndroidNotificationBuilder>();

    public static AndroidNotificationManager Instance
    {
        get { return _instance; }
    }

    public void ScheduleLocalNotification(AndroidNotificationBuilder notification)
    {
        _scheduled.Add(notification);
        Debug.LogFormat("AndroidNotificationManager (stand-in): notification {0} '{1}' in {2} s kept, not shown.",
            notification.Id, notification.Message, notification.Time);
    }

    public void CancelAllLocalNotifications()
    {
        Debug.LogFormat("AndroidNotificationManager (stand-in): {0} notification(s) cancelled.", _scheduled.Count);
        _scheduled.Clear();
    }
}
