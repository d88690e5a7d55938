/*
 * Builds the start scene in three steps: a camera and event system, one Managers object carrying
 * every manager component, then the loading screen, with AppStart added last. The loading screen
 * is assembled inactive, its serialized fields filled by reflection through Set, and only then
 * switched on, so its Awake sees a full set of references. Child and Spinner only create and
 * parent objects; the caller decides which field each one is stored in.
 */
using System.Reflection;
using Game;
using Game.Analytics;
using Game.Collections;
using Game.Paintings;
using Game.UI;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.InputSystem;
using ObleNia.UI;
using Telvatra.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Does what the engine's loader does with the first scene: creates the objects it holds, with
    /// the serialized references they read, so that AppStart.Start runs at the next frame. A link
    /// that opened the game reaches TelvatraManager, as the Android side sends it.
    /// </summary>
    public static class StartScene
    {
        public static AppStart Build(string launchLink = null)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            // The tag lets lookups of the main camera by tag find this one.
            camera.gameObject.tag = "MainCamera";

            var managers = new GameObject("Managers");
            managers.AddComponent<CoroutineStarter>();
            managers.AddComponent<ScenesManager>();
            managers.AddComponent<EventScheduler>();
            managers.AddComponent<ChaptersManager>();
            managers.AddComponent<PaintingsManager>();
            managers.AddComponent<CollectionsManager>();
            managers.AddComponent<InputManager>();
            managers.AddComponent<ParticlesManager>();
            managers.AddComponent<SessionManager>();
            managers.AddComponent<SwrveComponent>();
            managers.AddComponent<GameOptions>();
            managers.AddComponent<GameCenterProvider>();
            managers.AddComponent<CrashLogger>();
            // The link is handed to TelvatraManager here, before AppStart exists, so it is passed
            // on before AppStart.Start can run.
            var telvatra = TelvatraManager.Instance;
            if (launchLink != null)
                telvatra.OnDeepLinkReceived(launchLink);

            BuildLoadingScreen();

            // Added last and active, so every manager above has already had its Awake when
            // AppStart.Start runs at the next frame.
            return new GameObject("AppStart").AddComponent<AppStart>();
        }

        private static void BuildLoadingScreen()
        {
            // Serialized references are set before Awake, as the engine's loader does.
            var go = new GameObject("LoadingScreen");
            // Components added to an inactive object defer Awake until it is activated; without
            // this, LoadingScreen's Awake would run inside AddComponent with every field still
            // null.
            go.SetActive(false);
            var screen = go.AddComponent<LoadingScreen>();

            var panel = Child(go, "Panel");
            Set(screen, "lsObject", panel);
            Set(screen, "lsBar", Child(panel, "Bar").AddComponent<Slider>());
            Set(screen, "lsCaption", Child(panel, "Caption").AddComponent<Text>());
            Set(screen, "lsPercentage", Child(panel, "Percentage").AddComponent<Text>());
            Set(screen, "lsSpinner", Spinner(panel));

            var fast = Child(go, "FastPanel");
            Set(screen, "lsFastObject", fast);
            Set(screen, "lsFastBackImage", Child(fast, "Back").AddComponent<Image>());
            Set(screen, "lsFastSpinner", Spinner(fast));

            // Activating the root wakes LoadingScreen and every child created under it, now with
            // all references set.
            go.SetActive(true);
        }

        private static ImageSpinner Spinner(GameObject parent)
        {
            var go = Child(parent, "Spinner");
            var spinner = go.AddComponent<ImageSpinner>();
            // The parent chain is still inactive here, so the image is assigned before the
            // spinner's Awake can run.
            spinner.outputImage = go.AddComponent<GartevikImage>();
            return spinner;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // False keeps the child's local position, rotation and scale as created instead of
            // preserving a world position.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Sets a serialized field, declared on the component's type or a base type.</summary>
        public static void Set(object target, string field, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var type = target.GetType();
            // GetField with NonPublic does not return private fields declared on a base type, so
            // each base type is asked in turn until one declares the name.
            while (type.GetField(field, flags) == null)
                type = type.BaseType;
            type.GetField(field, flags).SetValue(target, value);
        }
    }
}
