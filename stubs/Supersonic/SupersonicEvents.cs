// Stand-in for the Supersonic (ironSource) ads SDK's event hub (SupersonicEvents, SupersonicError).
// Not a rebuild: there is no ad network here, so no ad is ever available and none of these events
// is ever raised.
using System;

public class SupersonicError
{
    private readonly int _code;
    private readonly string _description;

    public SupersonicError(int code, string description)
    {
        _code = code;
        _description = description;
    }

    public int getErrorCode()
    {
        return _code;
    }

    public string getDescription()
    {
        return _description;
    }
}

public static class SupersonicEvents
{
    public static event Action onInterstitialInitSuccessEvent;
    public static event Action<SupersonicError> onInterstitialInitFailedEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
}
