// Stand-in for Stan's Assets' Google Play Games services (GooglePlayConnection, GooglePlayManager
// and their models). Not a rebuild: the player is never signed in, so a connection attempt fails,
// and every load, submit or update request answers as failed; nothing is sent.
using System;
using System.Collections.Generic;
using SA.Common.Util;
using UnityEngine;

/// <summary>
/// Requests on GooglePlayManager and GooglePlayConnection each queue one answer for the next frame
/// through FrameAnswers, and every answer reports failure. Results built here pass false to
/// GooglePlayResult, and Connect reports IsSuccess false. CheckState is always false and player is
/// always null. ActionPlayerConnected and ActionPlayerDisconnected are never raised. Nothing here
/// fills the Achievements and LeaderBoards lists, so GetAchievement gives null unless a caller adds
/// entries to the returned list. GetCurrentPlayerScore also gives null.
/// </summary>
public enum GPBoardTimeSpan
{
    ALL_TIME
}

public enum GPCollectionType
{
    GLOBAL
}

public enum GPAchievementType
{
    INCREMENTAL
}

public enum GPAchievementState
{
    HIDDEN
}

public class GooglePlayerTemplate
{
    public string playerId;
}

public class GPScore
{
    public long LongScore;
    public string LeaderboardId;
}

public class GPLeaderBoard
{
    public GPLeaderBoard(string id)
    {
        Id = id;
    }

    public string Id { get; private set; }

    /// <summary>
    /// No player is signed in, so no board holds a score of theirs.
    /// </summary>
    public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
    {
        return null;
    }
}

public class GPAchievement
{
    public string Id;
    public int CurrentSteps;
    public int TotalSteps;
    public GPAchievementType Type;
    public GPAchievementState State;
}

public class GooglePlayResult
{
    public GooglePlayResult(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsSucceeded { get; private set; }
}

public class GP_LeaderboardResult : GooglePlayResult
{
    public GP_LeaderboardResult(GPLeaderBoard leaderboard) : base(false)
    {
        Leaderboard = leaderboard;
    }

    public GPLeaderBoard Leaderboard { get; private set; }
}

public class GP_AchievementResult : GooglePlayResult
{
    public GP_AchievementResult(string id) : base(false)
    {
        achievementId = id;
    }

    public string achievementId;
}

public class GooglePlayConnectionResult
{
    public bool IsSuccess { get; internal set; }
}

public class GooglePlayConnection
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;
    public static event Action ActionPlayerConnected;
    public static event Action ActionPlayerDisconnected;

    /// <summary>
    /// True when a player is signed in; never here.
    /// </summary>
    public static bool CheckState()
    {
        return false;
    }

    public void Connect()
    {
        FrameAnswers.Next(() =>
        {
            Debug.Log("GooglePlayConnection (stand-in): sign-in is not available.");
            if (ActionConnectionResultReceived != null)
                ActionConnectionResultReceived(new GooglePlayConnectionResult { IsSuccess = false });
        });
    }
}

public class GooglePlayManager
{
    public static event Action<GP_AchievementResult> ActionAchievementUpdated;
    public static event Action<GooglePlayResult> ActionAchievementsLoaded;
    public static event Action<GooglePlayResult> ActionLeaderboardsLoaded;
    public static event Action<GP_LeaderboardResult> ActionScoreSubmited;

    private readonly List<GPAchievement> _achievements = new List<GPAchievement>();
    private readonly List<GPLeaderBoard> _leaderBoards = new List<GPLeaderBoard>();

    public GooglePlayerTemplate player
    {
        get { return null; }
    }

    public List<GPAchievement> Achievements
    {
        get { return _achievements; }
    }

    public List<GPLeaderBoard> LeaderBoards
    {
        get { return _leaderBoards; }
    }

    public GPAchievement GetAchievement(string id)
    {
        return _achievements.Find(x => x.Id == id);
    }

    public void LoadAchievements()
    {
        FrameAnswers.Next(() =>
        {
            if (ActionAchievementsLoaded != null)
                ActionAchievementsLoaded(new GooglePlayResult(false));
        });
    }

    public void LoadLeaderBoards()
    {
        FrameAnswers.Next(() =>
        {
            if (ActionLeaderboardsLoaded != null)
                ActionLeaderboardsLoaded(new GooglePlayResult(false));
        });
    }

    public void SubmitScoreById(string leaderboardId, long score, string tag)
    {
        FrameAnswers.Next(() =>
        {
            if (ActionScoreSubmited != null)
                ActionScoreSubmited(new GP_LeaderboardResult(new GPLeaderBoard(leaderboardId)));
        });
    }

    public void IncrementAchievementById(string id, int steps)
    {
        FrameAnswers.Next(() =>
        {
            if (ActionAchievementUpdated != null)
                ActionAchievementUpdated(new GP_AchievementResult(id));
        });
    }

    public void UnlockAchievementById(string id)
    {
        FrameAnswers.Next(() =>
        {
            if (ActionAchievementUpdated != null)
                ActionAchievementUpdated(new GP_AchievementResult(id));
        });
    }

    public void RevealAchievementById(string id)
    {
    }

    public void SetStepsImmediate(string id, int steps)
    {
    }

    public void ResetAchievement(string id)
    {
    }

    public void ResetLeaderBoard(string id)
    {
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("GooglePlayManager (stand-in): no achievements UI.");
    }

    public void ShowLeaderBoardById(string id)
    {
        Debug.Log("GooglePlayManager (stand-in): no leaderboard UI for '" + id + "'.");
    }
}
