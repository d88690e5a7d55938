/*
 * Shows one log line with the given text and background colours, and on click opens the console's
 * popup with the full text when the text's preferred width exceeds its rect, meaning it is cut
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LogString : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    protected Text text;
    [SerializeField]
    protected Image backImage;

    public void Initialize(string logString, Color textColor, Color backColor)
    {
        text.text = logString;
        text.color = textColor;
        backImage.color = backColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (LayoutUtility.GetPreferredWidth(text.rectTransform) > text.rectTransform.rect.width)
        {
            DarkConsole.ShowPopUpText(text.text);
        }
    }
}
