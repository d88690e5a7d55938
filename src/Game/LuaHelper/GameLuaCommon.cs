/*
 * Static entry points that switch to a location or open a closeup through the scene manager,
 * always with the shared scene parameter callback and the fast loading screen; only OpenCloseup
 * passes a close handler.
 */
using UnityEngine;

using System;


namespace Game.LuaHelper
{
    public static class GameLuaCommon
    {
        public static void SwitchLocation(string locName)
        {
            ScenesManager.Instance.SwitchScene(locName, ScenesParamSetter.GetSceneParam,
                null, ScenesManager.LoadingScreenType.Fast);
        }

        public static void OpenCloseup(string locName, Action<bool> onCloseHandler = null)
        {
            ScenesManager.Instance.OpenCloseup(locName, ScenesParamSetter.GetSceneParam,
                null, ScenesManager.LoadingScreenType.Fast, onCloseHandler);
        }
    }
}
