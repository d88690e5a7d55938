/*
 * Mirrors the iOS notification action settings for behavior, context and activation mode; members
 * take implicit values 0 and 1 in declaration order.
 */
using UnityEngine;

public enum UIUserNotificationActionBehavior
{
    UIUserNotificationActionBehaviorDefault,
    UIUserNotificationActionBehaviorTextInput
}

public enum UIUserNotificationActionContext
{
    UIUserNotificationActionContextDefault,
    UIUserNotificationActionContextMinimal
}

public enum UIUserNotificationActivationMode
{
    UIUserNotificationActivationModeForeground,
    UIUserNotificationActivationModeBackground
}
