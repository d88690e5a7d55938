// Stand-in for the parts of Stan's Assets' iOS Native that the game's iOS classes name (IOSDialog,
// GameCenterManager and the GK_* models, ISN_Security, SA.IOSNative.StoreKit). This build is for
// Android, so the iOS services are not here: the player is never authenticated, the store never
// loads, nothing is bought, requests answer as failed on the next frame and a dialog answers
// CLOSED (dismissed).
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Common.Util;
using UnityEngine;

/// <summary>
/// Each request queues one answer for the next frame through FrameAnswers. Handlers are looked up
/// only when that answer runs, so handlers added after the call still get it. Every Result built
/// here carries the Error from NotAvailable (code 1), so IsSucceeded is false. BuyProduct answers
/// Failed, RetrieveLocalReceipt answers null, and IsPlayerAuthenticated is false. Products and
/// registered achievements are only held in lists for later lookup.
/// </summary>
internal static class IOSNativeStandIn
{
    public static Error NotAvailable()
    {
        return new Error(1, "iOS services are not available in this build (stand-in).");
    }
}

public enum IOSDialogResult
{
    YES,
    DECLINED,
    CLOSED
}

public class IOSDialog
{
    public event Action<IOSDialogResult> OnComplete;

    private IOSDialog(string title, string message)
    {
        Debug.LogFormat("IOSDialog (stand-in): '{0}' / '{1}' dismissed.", title, message);
        FrameAnswers.Next(() =>
        {
            if (OnComplete != null)
                OnComplete(IOSDialogResult.CLOSED);
        });
    }

    public static IOSDialog Create(string title, string message, string yes, string no)
    {
        return new IOSDialog(title, message);
    }
}

public enum GK_TimeSpan
{
    ALL_TIME
}

public enum GK_CollectionType
{
    FRIENDS
}

public class GK_Player
{
    public string Id;
}

public class GK_AchievementTemplate
{
    public string Id;
    public string Title;
    public string Description;
    public float _progress;

    public float Progress
    {
        get { return _progress; }
    }
}

public class GK_Score
{
    public long LongScore;
    public string LeaderboardId;
}

public class GK_Leaderboard
{
    public GK_Leaderboard(string id)
    {
        Id = id;
    }

    public string Id { get; private set; }

    /// <summary>
    /// No player is authenticated, so no board holds a score of theirs.
    /// </summary>
    public GK_Score GetCurrentPlayerScore(GK_TimeSpan timeSpan, GK_CollectionType collection)
    {
        return null;
    }
}

public class GK_LeaderboardResult : Result
{
    public GK_LeaderboardResult(Error error, GK_Leaderboard leaderboard) : base(error)
    {
        Leaderboard = leaderboard;
    }

    public GK_Leaderboard Leaderboard { get; private set; }
}

public class GK_AchievementProgressResult : Result
{
    public GK_AchievementProgressResult(Error error, GK_AchievementTemplate achievement) : base(error)
    {
        Achievement = achievement;
    }

    public GK_AchievementTemplate Achievement { get; private set; }
}

public static class GameCenterManager
{
    public static event Action<Result> OnAuthFinished;
    public static event Action<Result> OnAchievementsLoaded;
    public static event Action<GK_AchievementProgressResult> OnAchievementsProgress;
    public static event Action<GK_LeaderboardResult> OnLeadrboardInfoLoaded;
    public static event Action<GK_LeaderboardResult> OnScoreSubmitted;

    private static readonly List<GK_AchievementTemplate> _achievements = new List<GK_AchievementTemplate>();

    public static bool IsPlayerAuthenticated
    {
        get { return false; }
    }

    public static GK_Player Player
    {
        get { return null; }
    }

    public static List<GK_AchievementTemplate> Achievements
    {
        get { return _achievements; }
    }

    public static void Init()
    {
        FrameAnswers.Next(() =>
        {
            if (OnAuthFinished != null)
                OnAuthFinished(new Result(IOSNativeStandIn.NotAvailable()));
        });
    }

    public static void RegisterAchievement(GK_AchievementTemplate achievement)
    {
        // Registering an Id again replaces the earlier entry instead of adding a second one, so
        // RegisterAchievement keeps at most one entry per Id.
        _achievements.RemoveAll(x => x.Id == achievement.Id);
        _achievements.Add(achievement);
    }

    public static GK_AchievementTemplate GetAchievement(string id)
    {
        return _achievements.Find(x => x.Id == id);
    }

    public static void LoadAchievements()
    {
        FrameAnswers.Next(() =>
        {
            if (OnAchievementsLoaded != null)
                OnAchievementsLoaded(new Result(IOSNativeStandIn.NotAvailable()));
        });
    }

    public static void SubmitAchievement(float percent, string id, bool notify)
    {
        FrameAnswers.Next(() =>
        {
            // An Id that was never registered still gets a fresh template with that Id and zero
            // progress, so handlers never see a null Achievement.
            var achievement = GetAchievement(id) ?? new GK_AchievementTemplate { Id = id };
            if (OnAchievementsProgress != null)
                OnAchievementsProgress(new GK_AchievementProgressResult(IOSNativeStandIn.NotAvailable(), achievement));
        });
    }

    public static void ResetAchievements()
    {
    }

    public static void ShowAchievements()
    {
        Debug.Log("GameCenterManager (stand-in): no achievements UI.");
    }

    public static void LoadLeaderboardInfo(string leaderboardId)
    {
        FrameAnswers.Next(() =>
        {
            if (OnLeadrboardInfoLoaded != null)
                OnLeadrboardInfoLoaded(new GK_LeaderboardResult(IOSNativeStandIn.NotAvailable(), new GK_Leaderboard(leaderboardId)));
        });
    }

    public static void ReportScore(long score, string leaderboardId, int context)
    {
        FrameAnswers.Next(() =>
        {
            if (OnScoreSubmitted != null)
                OnScoreSubmitted(new GK_LeaderboardResult(IOSNativeStandIn.NotAvailable(), new GK_Leaderboard(leaderboardId)));
        });
    }

    public static void ShowLeaderboard(string leaderboardId)
    {
        Debug.Log("GameCenterManager (stand-in): no leaderboard UI for '" + leaderboardId + "'.");
    }
}

public class ISN_LocalReceiptResult
{
    public byte[] Receipt;
}

public class ISN_Security
{
    public static event Action<ISN_LocalReceiptResult> OnReceiptLoaded;
    public static event Action<Result> OnReceiptRefreshComplete;

    /// <summary>
    /// There is no receipt: the answer is null.
    /// </summary>
    public void RetrieveLocalReceipt()
    {
        FrameAnswers.Next(() =>
        {
            if (OnReceiptLoaded != null)
                OnReceiptLoaded(null);
        });
    }

    public void StartReceiptRefreshRequest()
    {
        FrameAnswers.Next(() =>
        {
            if (OnReceiptRefreshComplete != null)
                OnReceiptRefreshComplete(new Result(IOSNativeStandIn.NotAvailable()));
        });
    }
}

namespace SA.IOSNative.StoreKit
{
    public enum ProductType
    {
        Consumable,
        Nonconsumable
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
        Deferred,
        Failed
    }

    public class Product
    {
        public string Id;
        public ProductType Type;
        public bool IsAvailable;
        public string DisplayName = string.Empty;
        public string Description = string.Empty;
        public string LocalizedPrice = string.Empty;
        public string CurrencyCode = string.Empty;
        public float Price;
    }

    public class PurchaseResult
    {
        public PurchaseResult(string productIdentifier, PurchaseState state)
        {
            ProductIdentifier = productIdentifier;
            State = state;
        }

        public string ProductIdentifier { get; private set; }
        public PurchaseState State { get; private set; }
        public string TransactionIdentifier { get; private set; }
    }

    public class RestoreResult : Result
    {
        public RestoreResult(Error error) : base(error)
        {
        }
    }

    public class PaymentManager
    {
        public static event Action<Result> OnStoreKitInitComplete;
        public static event Action OnRestoreStarted;
        public static event Action<RestoreResult> OnRestoreComplete;
        public static event Action<string> OnTransactionStarted;
        public static event Action<PurchaseResult> OnTransactionComplete;

        private readonly List<Product> _products = new List<Product>();

        /// <summary>
        /// The products the game added; the store never loads, so none is available.
        /// </summary>
        public List<Product> Products
        {
            get { return _products; }
        }

        public void AddProduct(Product product)
        {
            _products.Add(product);
        }

        public void LoadStore(bool forceLoad)
        {
            FrameAnswers.Next(() =>
            {
                if (OnStoreKitInitComplete != null)
                    OnStoreKitInitComplete(new Result(IOSNativeStandIn.NotAvailable()));
            });
        }

        public void BuyProduct(string productId)
        {
            FrameAnswers.Next(() =>
            {
                // Both events fire in the same frame, with Started first. The state is always
                // Failed, and TransactionIdentifier stays null.
                if (OnTransactionStarted != null)
                    OnTransactionStarted(productId);
                if (OnTransactionComplete != null)
                    OnTransactionComplete(new PurchaseResult(productId, PurchaseState.Failed));
            });
        }

        public void RestorePurchases()
        {
            FrameAnswers.Next(() =>
            {
                if (OnRestoreStarted != null)
                    OnRestoreStarted();
                if (OnRestoreComplete != null)
                    OnRestoreComplete(new RestoreResult(IOSNativeStandIn.NotAvailable()));
            });
        }

        public void FinishTransaction(string productId)
        {
        }
    }
}
