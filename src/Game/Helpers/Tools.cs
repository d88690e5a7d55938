/*
 * Extension helpers that format numbers with the locale's thousands separator and durations in
 * seconds with the locale's timer formats.
 */
using UnityEngine;
using Game.Analytics;
using System.Globalization;
using ObleNia.ResourceSystem;


// ReSharper disable once CheckNamespace
namespace Game.Helpers
{
    public static class Tools
    {
        /// <summary>
        /// Built once on first use, so a later change of the locale's separator is not picked up.
        /// </summary>
        private static NumberFormatInfo _numberFormatInfo;

        public static string NumberToString(this int number)
        {
            if (_numberFormatInfo == null)
            {
                var separator = LocaleManager.Instance.GetString("common", "ThousandSeparator");

                _numberFormatInfo = new NumberFormatInfo
                {
                    NumberGroupSeparator = separator,
                    NumberDecimalDigits = 0
                };
            }

            // "N" with zero decimal digits groups by threes; e.g. 1234567 with a space separator
            // gives "1 234 567".
            var str = number.ToString("N", _numberFormatInfo);

            return str;
        }

        public static string TimeToString(this int time, bool forceHmsFormat = false)
        {
            return TimeToString((float)time, forceHmsFormat);
        }

        public static string TimeToString(float time, bool forceHmsFormat = false)
        {
            // Any negative time means no limit and shows the locale's unlimited text.
            if (time < 0)
            {
                return LocaleManager.Instance.GetString("common", "TimerUnlimited");
            }

            // время со сдвигом +0.999 с целью того, чтобы в ряде случаев отображалось на 1 сек меньше, но визуально правидьно
            var timeLeftSec = (int)(time + 0.999f);
            // Example: 59.2 becomes 60, giving 0 seconds, 1 minute and the MM_SS format; 3725
            // gives 1 hour, 2 minutes, 5 seconds and the HH_MM_SS format.
            var timeLeftSecTemp = timeLeftSec;
            var sec = timeLeftSecTemp % 60;
            timeLeftSecTemp = timeLeftSecTemp / 60;
            var min = timeLeftSecTemp % 60;
            timeLeftSecTemp = timeLeftSecTemp / 60;
            var hour = timeLeftSecTemp % 60;

            if (hour > 0 || forceHmsFormat)
            {
                string format;
                if (LocaleManager.Instance.TryGetString("common", "TimerFormat_HH_MM_SS", out format) && !string.IsNullOrEmpty(format))
                {
                    return string.Format(format, hour, min, sec);
                }
            }
            else
            {
                string format;
                if (LocaleManager.Instance.TryGetString("common", "TimerFormat_MM_SS", out format) && !string.IsNullOrEmpty(format))
                {
                    return string.Format(format, min, sec);
                }
            }
            
            // Reached when the chosen format is missing or empty in the locale, so callers can get
            // null.
            return null;
        }
    }
}
