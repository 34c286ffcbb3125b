/*
 * Provides the icon draw record used for colonist icons and a label drawer that paints a pawn's
 * name box, health overlay and draft line from rectangles precomputed in a MoodCache. The label
 * drawer resets font, color and anchor when done.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
    public struct IconDrawCall
    {
        public Texture2D texture;
        public string tooltip;
        public Color? color;

        /// <summary>
        /// Tooltip and color default to null; a null color makes the icon use the cache's icon
        /// color.
        /// </summary>
        public IconDrawCall(Texture2D texture, string tooltip = null, Color? color = null)
        {
            this.texture = texture;
            this.tooltip = tooltip;
            this.color = color;
        }
    }

    [StaticConstructorOnStartup]
    public static class GenMapUI2
    {
        // Copypasted - it's still internal
        public static readonly Texture2D OverlayHealthTex = SolidColorMaterials.NewSolidColorTexture(new Color(1f, 0f, 0f, 0.25f));

        // Copypasted - internal anyway
        public static void DrawPawnLabel(MoodCache cache)
        {
            Text.Font = GameFont.Tiny;
            GUI.color = new Color(1f, 1f, 1f, cache.EntryRectAlpha);

            // Draw background
            GUI.DrawTexture(cache.LabelRect, TexUI.GrayTextBG);

            // The health overlay is drawn only below 0.999, so a pawn at full health shows no bar.
            if (cache.HealthLevelPercent < 0.999f)
            {
                GUI.DrawTexture(cache.HealthBarRect, BaseContent.ClearTex);
                GUI.DrawTexture(cache.HealthBarFillRect, OverlayHealthTex);
            }

            GUI.color = cache.PawnNameColor;
            Text.Anchor = TextAnchor.UpperCenter;
            GUI.Label(cache.LabelTextRect, cache.PawnLabel, Text.CurFontStyle);
            if (cache.IsDrafted)
            {
                GUI.DrawTexture(cache.DraftLine, BaseContent.WhiteTex);
            }
            // Restores white color, upper-left anchor and Small font so later GUI drawing starts
            // from defaults.
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

    }
}
