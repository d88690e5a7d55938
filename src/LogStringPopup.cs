/*
 * Keeps a single popup showing a text, with an invisible full-screen button that closes it. Show
 * creates the popup on first use and then replaces its text and blocker on each call. Hide
 * destroys both and clears the instance, so the next Show instantiates a new popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogStringPopup : MonoBehaviour
{
    [SerializeField]
    protected Text textObj;

    #region Singleton

    private static LogStringPopup _instance;

    #endregion

    private GameObject _blocker;

    /// <summary>
    /// Reuses one popup instance; each call replaces its text and its full-screen blocker under
    /// the same parent.
    /// </summary>
    public static void Show(Transform parent, LogStringPopup prefab, string text)
    {
        if (_instance == null)
        {
            _instance = Instantiate(prefab, parent, false);
        }

        _instance.textObj.text = text;
        // Removing the previous blocker means repeated Show calls leave only one blocker.
        if (_instance._blocker != null)
        {
            Destroy(_instance._blocker);
        }
        _instance._blocker = _instance.CreateBlocker(parent);
    }

    public static void Hide()
    {
        if (_instance == null)
        {
            return;
        }

        Destroy(_instance._blocker);
        Destroy(_instance.gameObject);

        _instance = null;
    }

    GameObject CreateBlocker(Transform root)
    {
        var blocker = new GameObject("Blocker");
        var blockerTransform = blocker.AddComponent<RectTransform>();
        blockerTransform.SetParent(root, false);
        // Stretching the anchors to the whole parent with a zero size delta makes the blocker
        // cover the entire parent. The clear Image still receives raycasts, so a click anywhere on
        // it fires Hide.
        blockerTransform.anchorMin = Vector3.zero;
        blockerTransform.anchorMax = Vector3.one;
        blockerTransform.sizeDelta = Vector2.zero;
        blocker.AddComponent<GraphicRaycaster>();
        var blockerImage = blocker.AddComponent<Image>();
        blockerImage.color = Color.clear;
        var blockerButton = blocker.AddComponent<Button>();
        blockerButton.onClick.AddListener(Hide);
        return blocker;
    }
}
