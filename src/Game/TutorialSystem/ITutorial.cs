/*
 * Contract for tutorial hints attached to a GameObject found by path in the UI or the scene;
 * Active, ObjectForHint and Modal describe the hint currently shown.
 */
using UnityEngine;

namespace Game.TutorialSystem
{
    public interface ITutorial
    {
        bool ShowForUi(string gameObjectPath, string tutorialId, int maxShows, int radius, int quarter, bool modal);
        bool ShowForScene(string gameObjectPath, string tutorialId, int maxShows, int radius, int quarter, bool modal);
        void Hide();
        bool Active { get; }
        GameObject ObjectForHint { get; }
        bool Modal { get; }
    }
}
