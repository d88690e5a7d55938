// Stand-in for the Unity engine: Dropdown. Its list is never shown, as nothing is drawn; the
// blocker that covers the canvas while a list is open can still be made.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker", typeof(RectTransform));
            var rect = (RectTransform)blocker.transform;
            rect.SetParent(rootCanvas.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            blocker.AddComponent<Image>().color = Color.clear;
            return blocker;
        }
    }
}
