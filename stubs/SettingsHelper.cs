// Replacement for the SettingsHelper library (no registry serves it): only the members the mod calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Verse;

namespace SettingsHelper
{
    public static class ListingStandardHelper
    {
        public static float Gap = 12f;
        private static readonly HashSet<MethodInfo> openPickers = new HashSet<MethodInfo>();

        public class LabeledRadioValue<T>
        {
            public LabeledRadioValue(string label, T value)
            {
                Label = label;
                Value = value;
            }

            public string Label { get; set; }
            public T Value { get; set; }
        }

        public static Rect GetRect(Listing_Standard listing_Standard, float? height = null) =>
            listing_Standard.GetRect(height ?? Text.LineHeight);

        // A button with the label and the current colour; clicked, it shows R, G, B and A sliders below it until clicked again.
        // Each picker is told apart by its callback's method, since two pickers may share a label.
        public static void AddColorPickerButton(Listing_Standard listing_Standard, string label, Color color, Action<Color> callback)
        {
            var rect = GetRect(listing_Standard);
            var swatch = new Rect(rect.xMax - 60f, rect.y, 60f, rect.height);
            GUI.color = color;
            GUI.DrawTexture(swatch, BaseContent.WhiteTex);
            GUI.color = Color.white;
            if (Widgets.ButtonText(new Rect(rect.x, rect.y, rect.width - swatch.width, rect.height), label))
            {
                if (!openPickers.Remove(callback.Method))
                {
                    openPickers.Add(callback.Method);
                }
            }
            if (openPickers.Contains(callback.Method))
            {
                var picked = color;
                for (var i = 0; i < 4; i++)
                {
                    picked[i] = Widgets.HorizontalSlider(GetRect(listing_Standard), color[i], 0f, 1f, false, "RGBA".Substring(i, 1));
                }
                if (picked != color)
                {
                    callback(picked);
                }
            }
        }
    }
}
