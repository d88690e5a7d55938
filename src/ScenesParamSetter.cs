/*
 * Gives scene loading parameters by scene name: the script outputs are always empty and null, and
 * only the auto-destroy flag changes.
 */
using System;
using Game.Scene;

public static class ScenesParamSetter
{
    public static void GetSceneParam(string sceneName, out string tryAttachScript, out Type defAttachScript, out bool autoDestroy)
    {
        tryAttachScript = String.Empty;
        defAttachScript = null;

        // Any map or quest-items scene is kept, for example "room1_map"; a null sceneName throws
        // here.
        if(sceneName.EndsWith("_map") || sceneName.EndsWith("_quest_items"))
        {
            autoDestroy = false;
            return;
        }

        switch(sceneName)
        {
            case "close_up":
            case "ui_top_panel_map":
            case "ui_top_panel_room":
            case "ui_map_panel":
            case "ui_game_panel":
            case "ui_windows":
                autoDestroy = false;
                break;
            // Scenes not listed above, such as "kitchen", are destroyed automatically.
            default:
                autoDestroy = true;
                break;
        }
    }
}
