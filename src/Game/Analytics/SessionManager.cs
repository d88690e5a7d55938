/*
 * Tracks play sessions in persisted global values. StartSession stores the current UTC Unix time
 * as the start, FinishSession stores the elapsed seconds as play time, and the next StartSession
 * uses both to log how long the user was away. Application pause and resume finish and restart
 * sessions, but only after StartSession has been called at least once. Both start and finish also
 * send analytics events through Statistics.
 */
using UnityEngine;

namespace Game.Analytics 
{
    public class SessionManager : MonoBehaviour 
    {
        public static SessionManager Instance { get; private set; }

        public double SessionTime
        {
            get
            {
                // With no stored start the default is now, so the result is about 0 instead of
                // failing. The stored value must be a double for the cast.
                double sessionStartTime = (double) DataAccess.Instance.GlobalValueGet(SessionStartTime, ObleNia.Utils.UtcUnixTime());
                double session = ObleNia.Utils.UtcUnixTime() - sessionStartTime;
                return session;
            }
        }
        
        private const string SessionStartTime = "session_date_time"; // in seconds    
        private const string SessionPlayTime = "session_play_time"; // in seconds
        
        private bool _controlFocus;
        
        private SessionManager() { }

        public void Awake()
        {
            if (Instance != null)
            {
                Debug.LogErrorFormat("SessionManager: Only one instance of SessionManager is allowed!");
                return;
            }
            Instance = this;
        }
        
        protected void OnApplicationPause(bool pauseState) 
        {
            // _controlFocus is set only by StartSession and is never cleared, so pause handling
            // stays on once a session has started.
            if (!_controlFocus)
            {
                return;
            }

            if (pauseState)
            {
                FinishSession();
            }
            else
            {
                StartSession();
            }
        }

        public void StartSession()
        {
            _controlFocus = true;
            
            double now = ObleNia.Utils.UtcUnixTime();
            if (DataAccess.Instance.GlobalValueTryGet(SessionStartTime, out object prevSessionStartTime) 
                && DataAccess.Instance.GlobalValueTryGet(SessionPlayTime, out object prevSessionPlayTime))
            {
                // Example: a start of 1000 and a play time of 300 give a previous end of 1300, so
                // a start at 1500 logs 200 seconds inactive.
                double prevSessionEndTime = (double) prevSessionStartTime + (double) prevSessionPlayTime;
                double inactive = now - prevSessionEndTime;
                
                DataAccess.Instance.GlobalValueSet(SessionPlayTime, 0d);
                
                Debug.Log($"SessionManager: Start new session. User inactive time: {inactive}");
            }
            
            DataAccess.Instance.GlobalValueSet(SessionStartTime, now);
            
            Statistics statistics = Statistics.Instance;
            statistics.AdjustEvent("8up6n2");
            statistics.Event("hidden_artifacts.session.started");
        }

        public void FinishSession(bool forcedClose = false)
        {
            Statistics.Instance.Event(forcedClose ? "hidden_artifacts.session.app_closed"
                : "hidden_artifacts.session.finished");
            
            // This must run before the next StartSession overwrites the start time. SessionTime is
            // read again for the log, so the logged value can differ slightly from the stored one.
            DataAccess.Instance.GlobalValueSet(SessionPlayTime, SessionTime);

            Debug.LogFormat("Session time {0} sec.", SessionTime);
        }
    }
}
