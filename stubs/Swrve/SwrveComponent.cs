// Stand-in for the Swrve Unity SDK's component and SDK object (SwrveComponent, SwrveSDK) and the
// message and REST types that src/SwrveUnity's interfaces name. Not a rebuild: there is no Swrve
// server, so no in-app message ever arrives and the listeners set here are never called.
using SwrveUnity.Messaging;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    private static SwrveComponent _instance;

    public SwrveSDK SDK = new SwrveSDK();

    /// <summary>
    /// The component of the scene, or a new one when the scene holds none.
    /// </summary>
    public static SwrveComponent Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("SwrveComponent");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<SwrveComponent>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
            _instance = this;
    }
}

public class SwrveSDK
{
    public ISwrveMessageListener GlobalMessageListener { get; set; }

    public ISwrveCustomButtonListener GlobalCustomButtonListener { get; set; }
}

namespace SwrveUnity.Messaging
{
    public class SwrveMessageFormat
    {
    }

    public class SwrveMessage
    {
    }
}

namespace SwrveUnity.REST
{
    public class RESTResponse
    {
    }
}
