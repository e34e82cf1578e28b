/*
 * Formats how long remains until a UTC moment as a short localized string, or gives an empty
 * string once no time remains.
 */
namespace Assets.Scripts
{
    using System;
    using UnityEngine;

    public static class CraftingDateTimeExtensions
    {
        public static string GetTimeLeft(this DateTime baseTime)
        {
            float num = Mathf.Ceil((float) ((int) (baseTime - DateTime.UtcNow).TotalSeconds));
            // Zero or negative whole seconds, including the moment itself, yield empty text.
            if (num <= 0f)
            {
                return string.Empty;
            }
            return FGameUtil.LocalizedTimeIntervalToShortString(num, 2, false, 1, 1, 1, 1, 1);
        }
    }
}
