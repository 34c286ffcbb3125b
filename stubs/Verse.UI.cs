// Stand-in for RimWorld's UI (Verse): controls lay out and draw through UnityEngine.GUI's record, and react when
// Event.current is a mouse click inside their rect.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor;
        /// <summary>
        /// A fresh default style on each call; the game returns the style of the current Text.Font,
        /// aligned by Text.Anchor.
        /// </summary>
        public static GUIStyle CurFontStyle => new GUIStyle();
        public static float LineHeight => Font == GameFont.Tiny ? 16f : 22f;
    }

    public static class Prefs
    {
        public static float UIScale = 1f;
    }

    public static class BaseContent
    {
        public static readonly Texture2D WhiteTex = SolidColorMaterials.NewSolidColorTexture(Color.white);
        public static readonly Texture2D ClearTex = SolidColorMaterials.NewSolidColorTexture(Color.clear);
    }

    public static class SolidColorMaterials
    {
        public static Texture2D NewSolidColorTexture(Color color)
        {
            var texture = new Texture2D(1, 1) { name = "solid " + color };
            texture.SetPixels(new[] { color });
            texture.Apply();
            return texture;
        }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) =>
            new Rect(rect.x + margin, rect.y + margin, rect.width - margin * 2f, rect.height - margin * 2f);
        public static Rect AtZero(this Rect rect) => new Rect(0f, 0f, rect.width, rect.height);
    }

    public static class GenColor
    {
        public static Color ToTransparent(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
    }

    public static class GenText
    {
        // Text metrics of the stand-in: every character of the tiny font is 7 px wide.
        public static float GetWidthCached(this string s) => s.Length * 7f;

        public static string Truncate(this string str, float width, Dictionary<string, string> cache = null)
        {
            if (cache != null && cache.TryGetValue(str, out var cached))
            {
                return cached;
            }
            var result = str;
            while (result.Length > 0 && result.GetWidthCached() > width)
            {
                result = result.Substring(0, result.Length - 1);
                if (result.Length > 0 && (result + "...").GetWidthCached() <= width)
                {
                    result += "...";
                    break;
                }
            }
            if (cache != null)
            {
                cache[str] = result;
            }
            return result;
        }
    }

    public static class Translator
    {
        // No language data: a key stands for itself.
        public static string Translate(this string key) => key;
    }

    public static class Pulser
    {
        public static float PulseBrightness(float frequency, float minAlpha)
        {
            var wave = (Mathf.Sin(Environment.TickCount / 1000f * frequency * 2f * (float)Math.PI) + 1f) / 2f;
            return minAlpha + (1f - minAlpha) * wave;
        }
    }

    public static class TooltipHandler
    {
        // A tooltip shows only under the mouse; the stand-in has none to show.
        public static void TipRegion(Rect rect, string tip)
        {
        }
    }

    public static class GenMapUI
    {
        public static void DrawPawnLabel(Pawn pawn, Vector2 pos, float alpha, float truncateToWidth, Dictionary<string, string> truncatedLabelsCache)
        {
            var label = pawn.LabelShortCap.Truncate(truncateToWidth, truncatedLabelsCache);
            var width = label.GetWidthCached();
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.Label(new Rect(pos.x - width / 2f, pos.y, width, 12f), label, Text.CurFontStyle);
            GUI.color = Color.white;
        }
    }

    public static class Widgets
    {
        public static readonly Texture2D CheckboxOnTex = ContentFinder<Texture2D>.Get("UI/Widgets/CheckOn");
        public static readonly Texture2D CheckboxOffTex = ContentFinder<Texture2D>.Get("UI/Widgets/CheckOff");
        public static readonly Texture2D RadioButOnTex = ContentFinder<Texture2D>.Get("UI/Widgets/RadioButOn");
        public static readonly Texture2D RadioButOffTex = ContentFinder<Texture2D>.Get("UI/Widgets/RadioButOff");
        public static readonly Texture2D ButtonBGTex = ContentFinder<Texture2D>.Get("UI/Widgets/ButtonBG");

        public static float AdjustCoordToUIScalingFloor(float coord) => Mathf.Floor(coord * Prefs.UIScale) / Prefs.UIScale;
        public static float AdjustCoordToUIScalingCeil(float coord) => Mathf.Ceil(coord * Prefs.UIScale) / Prefs.UIScale;

        // True once for a mouse click inside the rect; the click is then used up.
        public static bool ButtonInvisible(Rect butRect)
        {
            if (Event.current.type == EventType.MouseDown && butRect.Contains(Event.current.mousePosition))
            {
                Event.current.Use();
                return true;
            }
            return false;
        }

        public static void Label(Rect rect, string label) => GUI.Label(rect, label, Text.CurFontStyle);

        public static bool ButtonText(Rect rect, string label)
        {
            GUI.DrawTexture(rect, ButtonBGTex);
            Label(rect, label);
            return ButtonInvisible(rect);
        }

        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
        {
            Label(rect, label);
            if (ButtonInvisible(rect))
            {
                checkOn = !checkOn;
            }
            GUI.DrawTexture(new Rect(rect.xMax - 24f, rect.y, 24f, 24f), checkOn ? CheckboxOnTex : CheckboxOffTex);
        }

        public static bool RadioButtonLabeled(Rect rect, string labelText, bool chosen)
        {
            Label(rect, labelText);
            GUI.DrawTexture(new Rect(rect.xMax - 24f, rect.y, 24f, 24f), chosen ? RadioButOnTex : RadioButOffTex);
            return ButtonInvisible(rect);
        }

        // A click at a point of the slider takes the value at that point.
        public static float HorizontalSlider(Rect rect, float value, float leftValue, float rightValue, bool middleAlignment = false, string label = null)
        {
            if (label != null)
            {
                Label(rect, label);
            }
            if (Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
            {
                value = leftValue + (rightValue - leftValue) * (Event.current.mousePosition.x - rect.x) / rect.width;
                Event.current.Use();
            }
            GUI.Record("slider " + value, rect, null);
            return value;
        }

        /// <summary>
        /// Only shifts a group by scrollPosition; the game's scroll view also draws scrollbars and
        /// scrolls with the mouse wheel.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) =>
            GUI.BeginGroup(new Rect(outRect.x - scrollPosition.x, outRect.y - scrollPosition.y, viewRect.width, viewRect.height));

        public static void EndScrollView() => GUI.EndGroup();

        /// <summary>
        /// angle is ignored, so the texture is drawn upright; the game rotates it about center.
        /// </summary>
        public static void DrawTextureRotated(Vector2 center, Texture tex, float angle, float scale = 1f)
        {
            var width = tex.width * scale;
            var height = tex.height * scale;
            GUI.DrawTexture(new Rect(center.x - width / 2f, center.y - height / 2f, width, height), tex);
        }
    }

    public class Listing_Standard
    {
        private Rect listingRect;
        private float curY;
        public float ColumnWidth => listingRect.width;

        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = 0f;
            GUI.BeginGroup(rect);
        }

        public void End() => GUI.EndGroup();

        public Rect GetRect(float height, float widthPct = 1f)
        {
            var rect = new Rect(0f, curY, ColumnWidth * widthPct, height);
            curY += height + 2f;
            return rect;
        }

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        public void GapLine(float gapHeight = 12f)
        {
            GUI.Record("line", new Rect(0f, curY + gapHeight / 2f, ColumnWidth, 1f), null);
            Gap(gapHeight);
        }

        /// <summary>
        /// One line high here, with maxHeight and tooltip unused; the game measures the label's
        /// wrapped height and shows the tooltip over it.
        /// </summary>
        public Rect Label(string label, float maxHeight = -1f, string tooltip = null)
        {
            var rect = GetRect(Text.LineHeight);
            Widgets.Label(rect, label);
            return rect;
        }

        /// <summary>
        /// The tooltip is ignored here; the game shows it over the row.
        /// </summary>
        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null) =>
            Widgets.CheckboxLabeled(GetRect(Text.LineHeight), label, ref checkOn);

        public float Slider(float val, float min, float max) => Widgets.HorizontalSlider(GetRect(22f), val, min, max, true);

        public bool ButtonTextLabeled(string label, string buttonLabel)
        {
            var rect = GetRect(30f);
            Widgets.Label(new Rect(rect.x, rect.y, rect.width / 2f, rect.height), label);
            return Widgets.ButtonText(new Rect(rect.x + rect.width / 2f, rect.y, rect.width / 2f, rect.height), buttonLabel);
        }
    }
}
