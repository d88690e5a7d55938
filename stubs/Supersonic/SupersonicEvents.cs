// Stand-in for the Supersonic (ironSource) ads SDK's event hub (SupersonicEvents, SupersonicError).
// Not a rebuild: there is no ad network here, so no ad is ever available and none of these events
// is ever raised.
using System;

public class SupersonicError
{
    public int getErrorCode()
    {
        return 0;
    }

    public string getDescription()
    {
        return null;
    }
}

public static class SupersonicEvents
{
    public static event Action onInterstitialInitSuccessEvent;
    public static event Action<SupersonicError> onInterstitialInitFailedEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
}
