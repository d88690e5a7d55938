/*
 * Shown state of an in-app message, plus settable show, dismiss and string-button callbacks.
 */
using System;

namespace ObleNia.Marketing
{
    public interface IInAppEvents
    {
        bool IsShown { get; }
        Action OnShowAction { get; set; }
        Action OnDismissAction { get; set; }
        Action<string> OnButtonAction { get; set; }
    }
}
