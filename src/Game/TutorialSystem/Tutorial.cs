using DataAccessLayer;
using Game.Windows;
using ObleNia.CameraTools;
using ObleNia.Windows;
using UnityEngine;

namespace Game.TutorialSystem
{
    /// <summary>
    /// Shows one tutorial hint at a time: the WinTutorial window with the text under the tutorial
    /// id, placed at radius from the object found at gameObjectPath in the given quarter around it
    /// (1 upper right, 2 upper left, 3 lower left, 4 lower right), with its arrow pointing at the
    /// object. Each tutorial is shown at most maxShows times; the count is kept in the database.
    /// </summary>
    public class Tutorial : ITutorial
    {
        private static Tutorial _instance;

        private readonly TutorialDbAccess _dbAccess = new TutorialDbAccess();
        private WinTutorial _window;

        public static ITutorial Instance
        {
            get { return _instance ?? (_instance = new Tutorial()); }
        }

        public bool Active { get { return _window != null; } }

        public GameObject ObjectForHint { get; private set; }

        public bool Modal { get; private set; }

        public bool ShowForUi(string gameObjectPath, string tutorialId, int maxShows, int radius, int quarter, bool modal)
        {
            return Show(gameObjectPath, tutorialId, maxShows, radius, quarter, modal, false);
        }

        public bool ShowForScene(string gameObjectPath, string tutorialId, int maxShows, int radius, int quarter, bool modal)
        {
            return Show(gameObjectPath, tutorialId, maxShows, radius, quarter, modal, true);
        }

        public void Hide()
        {
            if (_window != null)
                _window.Close();

            _window = null;
            ObjectForHint = null;
            Modal = false;
        }

        private bool Show(string gameObjectPath, string tutorialId, int maxShows, int radius, int quarter, bool modal, bool inScene)
        {
            int showCount = _dbAccess.GetShowCount(tutorialId);
            if (showCount >= maxShows)
                return false;

            var target = GameObject.Find(gameObjectPath);
            if (target == null || !target.activeInHierarchy)
            {
                Debug.LogWarningFormat("Tutorial: There is no active object '{0}' for tutorial '{1}'.", gameObjectPath, tutorialId);
                return false;
            }

            Hide();
            _dbAccess.SetShowCount(tutorialId, showCount + 1);

            // Scene objects are seen through the active camera, the windows through the top one.
            Vector2 targetPosition = target.transform.position;
            if (inScene)
                targetPosition = CameraManager.TransformPosition(CameraManager.ActiveCamera.name, AppGlobal.Constants.TopCameraName, targetPosition);

            bool right = quarter == 1 || quarter == 4;
            bool up = quarter == 1 || quarter == 2;
            var direction = new Vector2(right ? 1 : -1, up ? 1 : -1).normalized;
            var windowPosition = targetPosition + direction * radius;

            WindowsManager.Instance.OpenWindow(out _window, tutorialId, modal);
            // The window grows away from the object, from its corner nearest to it.
            _window.SetPosition(windowPosition, new Vector2(right ? 0 : 1, up ? 0 : 1));
            _window.SetArrowPosition(windowPosition, targetPosition + direction * (radius / 2f),
                Mathf.Atan2(-direction.y, -direction.x) * Mathf.Rad2Deg);

            ObjectForHint = target;
            Modal = modal;
            return true;
        }
    }
}
