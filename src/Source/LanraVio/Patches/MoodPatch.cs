/*
 * Draws each colonist bar entry in place of the patched drawing methods, through Harmony prefixes.
 * Two entry points feed DrawColonist, each with its own per-pawn MoodCache dictionary, and a third
 * clears those dictionaries and Main.LoveRelations so the next draw rebuilds them. DrawColonist
 * looks up or creates the pawn's cache and refreshes it when NeedsUpdate reports a change. It then
 * paints layers in a fixed order, so later textures cover earlier ones: background, schedule and
 * break boxes, selection brackets, portrait and icons, side bar, label and weapon. Box textures
 * are shared through Main.TextureCache, keyed by rectangle, and bracket positions through the
 * Main.bracketLocs buffer.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
    public class MoodPatch
    {
        /// <summary>
        /// Prefix for the colonist bar drawer; it uses Main.MoodCache, so its cached layout never
        /// mixes with the group drawer's entries in Main.GroupMoodCache.
        /// </summary>
        public static bool CGColonistBarColonistDrawerPrefix(
            object __instance,
            ref Rect rect,
            ref Pawn colonist,
            ref Map pawnMap,
            ref bool highlight,
            ref bool reordering)
        {
            return DrawColonist(__instance, ref rect, ref colonist, ref pawnMap, ref highlight, ref reordering, Main.MoodCache);
        }

        public static bool CGColonistGroupPrefix(
            object __instance,
            ref Rect rect,
            ref Pawn colonist,
            ref Map pawnMap,
            ref bool reordering)
        {
            // The group drawer has no highlight parameter, so a local false is passed by ref; the
            // highlight box is therefore never drawn through this route.
            bool highlight = false;
            return DrawColonist(__instance, ref rect, ref colonist, ref pawnMap, ref highlight, ref reordering, Main.GroupMoodCache);
        }

        /// <summary>
        /// Empties both mood caches and the shared love relation table, so every pawn gets a fresh
        /// MoodCache on its next draw; returning true lets the patched method run as well.
        /// </summary>
        public static bool CGMarkColonistsDirty(object __instance)
        {
            Main.MoodCache.Clear();
            Main.GroupMoodCache.Clear();
            Main.LoveRelations.Clear();
            return true;
        }

        /// <summary>
        /// Returns false in every path, so as a Harmony prefix it always replaces the original
        /// draw; the order of the blocks below is the layering order on screen.
        /// </summary>
        public static bool DrawColonist(
            object __instance,
            ref Rect rect,
            ref Pawn colonist,
            ref Map pawnMap,
            ref bool highlight,
            ref bool reordering,
            Dictionary<int, MoodCache> moodCaches)
        {
            // Some methods are in colonistBar so we need it
            ColonistBar colonistBar = Find.ColonistBar;

            bool drawEntryBox = false;
            bool top = false;
            bool dead = colonist.Dead;
            MoodCache cache;

            // Caches are keyed by thingIDNumber; on a pawn's first draw a new MoodCache is built
            // and registered under its PawnId.
            if (moodCaches.ContainsKey(colonist.thingIDNumber))
            {
                cache = moodCaches[colonist.thingIDNumber];
            }
            else
            {
                cache = new MoodCache(colonist);
                moodCaches.Add(cache.PawnId, cache);
            }

            // A full Update runs only when NeedsUpdate(rect) says so; otherwise just the selection
            // flag is refreshed each frame, checking the corpse for a dead colonist because the
            // selector holds the corpse rather than the pawn.
            if (cache.NeedsUpdate(rect))
            {
                cache.Update(ref rect, colonist, pawnMap, ref reordering, colonistBar, __instance);
            }
            else
            {
                cache.IsSelected = dead ? Find.Selector.SelectedObjects.Contains(colonist.Corpse) : Find.Selector.SelectedObjects.Contains(colonist);
            }

            bool drawPortrait = cache.DrawPortrait;
            HidingMode hidingMode = Main.Settings.HidingMode;
            // Colors set for each layer are reset to this value afterwards, so one layer's tint
            // does not leak into the next.
            Color oldColor = cache.DefaultColor;

            // Draw background
            if (drawPortrait || hidingMode >= HidingMode.ShowNameBoxPortrait)
            {
                GUI.color = oldColor;
                GUI.DrawTexture(rect, ColonistBar.BGTex);
            }

            if (drawPortrait)
            {
                // Draw task box
                if (Main.Settings.ScheduleBox && !cache.IsCaravanMember)
                {
                    TimeAssignmentDef schedule = cache.Schedule;
                    if (schedule != TimeAssignmentDefOf.Anything)
                    {
                        GUI.color = schedule.color;
                        // Each distinct rectangle gets its own TextureCache entry, created on
                        // first use and reused on later frames for the box texture.
                        if (!Main.TextureCache.ContainsKey(cache.BiggerRect))
                        {
                            Main.TextureCache.Add(cache.BiggerRect, new TextureCache());
                        }
                        Texture2D tex = Main.TextureCache[cache.BiggerRect].CreateBox(ref cache.BiggerRect, ref cache.Thickness);
                        GUI.DrawTexture(cache.BiggerRect, tex);
                        GUI.color = oldColor;
                    }
                }

                // Draw mood
                if (cache.HasMood)
                {
                    GUI.DrawTexture(cache.MoodRect, cache.MoodTexture);

                    if (Main.Settings.BreakBox)
                    {
                        // Extreme, Minor and Major always request a break box, Neutral only when
                        // NeutralBreakBox is on, and any other level requests none. BreakBoxOnTop
                        // decides the layer: for example, Minor with BreakBoxOnTop on sets top, so
                        // the box is drawn after the side bar; with it off, drawEntryBox draws it
                        // here, under the portrait.
                        switch (cache.MoodLevel)
                        {
                            // Draw break level indicator
                            case MoodLevel.Extreme:
                            case MoodLevel.Minor:
                            case MoodLevel.Major:
                            {
                                if (Main.Settings.BreakBoxOnTop)
                                {
                                    top = true;
                                }
                                else
                                {
                                    drawEntryBox = true;
                                }
                                break;
                            }
                            case MoodLevel.Neutral:
                            {
                                if (Main.Settings.NeutralBreakBox)
                                {
                                    if (Main.Settings.BreakBoxOnTop)
                                    {
                                        top = true;
                                    }
                                    else
                                    {
                                        drawEntryBox = true;
                                    }
                                }
                                break;
                            }
                        }

                        // Drawn here, before the portrait, so the pawn texture covers the box's
                        // inner area.
                        if (drawEntryBox)
                        {
                            GUI.color = cache.MoodColor;
                            if (!Main.TextureCache.ContainsKey(cache.SmallerRect))
                            {
                                Main.TextureCache.Add(cache.SmallerRect, new TextureCache());
                            }
                            Texture2D tex = Main.TextureCache[cache.SmallerRect].CreateBox(ref cache.SmallerRect, ref cache.Thickness);
                            GUI.DrawTexture(cache.SmallerRect, tex);
                            GUI.color = oldColor;
                        }
                    }
                }
            }

            // Draw selection brackets and background highlight box
            if (drawPortrait || hidingMode >= HidingMode.ShowNameBoxPortrait)
            {
                // The highlight box uses the entry rect itself as its TextureCache key, so it
                // shares a texture with any other layer that uses an equal rect.
                if (highlight)
                {
                    if (!Main.TextureCache.ContainsKey(rect))
                    {
                        Main.TextureCache.Add(rect, new TextureCache());
                    }
                    Texture2D tex = Main.TextureCache[rect].CreateBox(ref rect, ref cache.Thickness);
                    GUI.DrawTexture(rect, tex);
                }

                // On the map view only a selected pawn or corpse gets brackets; on the world view
                // brackets appear only for a caravan member whose caravan is selected.
                if (cache.IsSelected && !WorldRendererUtility.WorldRenderedNow)
                {
                    DrawSelectionOverlayOnGUI(colonist, ref cache.SelectionRect, cache);
                }
                else if (WorldRendererUtility.WorldRenderedNow && cache.IsCaravanMember && cache.IsCaravanSelected)
                {
                    DrawCaravanSelectionOverlayOnGUI(cache.Caravan, ref cache.SelectionRect, cache);
                }
            }

            // Unlike the background test this is an equality check, so of the hiding modes only
            // ShowNameBoxPortrait itself draws the portrait when drawPortrait is false.
            if (drawPortrait || hidingMode == HidingMode.ShowNameBoxPortrait)
            {
                // When ForcePortrait is on, a draft change marks the portrait dirty once and
                // clears the flag, so the portrait is rebuilt once per change rather than every
                // frame.
                if (Main.Settings.ForcePortrait && cache.DraftedChanged)
                {
                    PortraitsCache.SetDirty(colonist);
                    cache.DraftedChanged = false;
                }
                // Draw cryptosleep tex
                if (cache.InCrypto)
                {
                    GUI.DrawTexture(cache.CryptoRect, Main.cryptosleep);
                }
                // Draw pawn
                GUI.DrawTexture(cache.PawnTexturePosition, PortraitsCache.Get(colonist, cache.PawnTextureSize, Rot4.South, cache.PawnTextureCameraOffset, cache.PawnTextureCameraZoom));

                // A dead colonist gets the dead overlay instead of status icons.
                if (dead)
                {
                    // Draw dead pawn overlay
                    GUI.DrawTexture(rect, Main.DeadColonistTex);
                }
                else if (cache.IconsToDraw.Count > 0)
                {
                    // Draw colonist icons
                    GUI.color = cache.IconColor;
                    DrawIcons(ref rect, cache);
                    GUI.color = oldColor;
                }
            }

            // Draw side bar
            if (drawPortrait && !dead)
            {
                // Draw pregnancy icon
                if (cache.IsPregnant)
                {
                    // At severity 4 the cached color's alpha is overwritten with a pulsing value
                    // each frame, making the stork icon flash.
                    if (cache.PregnantSeverity == 4)
                    {
                        cache.PregnantColor.a = Pulser.PulseBrightness(1f, 0.6f);
                    }
                    GUI.color = cache.PregnantColor;
                    GUI.DrawTexture(cache.PregnantRect, Main.stork);
                    GUI.color = oldColor;
                }

                // Draw illness icon
                if (cache.Illness)
                {
                    // Illness severity is compared against 4 as a float; only that exact value
                    // pulses the icon.
                    if (cache.IllnessSeverity == 4f)
                    {
                        cache.IllnessColor.a = Pulser.PulseBrightness(1f, 0.6f);
                    }
                    GUI.color = cache.IllnessColor;
                    GUI.DrawTexture(cache.IllnessRect, Main.illness, ScaleMode.ScaleToFit);
                    GUI.color = oldColor;
                }

                // Draw hot illness icon
                if (cache.ThermalHot)
                {
                    // Serious and Deadly heat injury stages pulse the icon; lower stages keep the
                    // cached color.
                    if (cache.HotSeverity == TemperatureInjuryStage.Serious || cache.HotSeverity == TemperatureInjuryStage.Deadly)
                    {
                        cache.HotColor.a = Pulser.PulseBrightness(1f, 0.6f);
                    }
                    GUI.color = cache.HotColor;
                    GUI.DrawTexture(cache.HotRect, Main.thermal, ScaleMode.ScaleToFit);
                    GUI.color = oldColor;
                }

                // Draw cold illness icon
                if (cache.ThermalCold)
                {
                    if (cache.ColdSeverity == TemperatureInjuryStage.Serious || cache.ColdSeverity == TemperatureInjuryStage.Deadly)
                    {
                        cache.ColdColor.a = Pulser.PulseBrightness(1f, 0.6f);
                    }
                    GUI.color = cache.ColdColor;
                    GUI.DrawTexture(cache.ColdRect, Main.thermal, ScaleMode.ScaleToFit);
                    GUI.color = oldColor;
                }

                // Draw bleeding icon
                if (cache.BleedingSize > 0)
                {
                    // When BleedingFlash is set the icon is tinted white with a pulsing alpha;
                    // otherwise it keeps the color already in GUI.color.
                    if (cache.BleedingFlash)
                    {
                        GUI.color = new Color(1f, 1f, 1f, Pulser.PulseBrightness(1f, 0.6f));
                    }
                    GUI.DrawTexture(cache.BleedingRect, Main.bleeding, ScaleMode.ScaleToFit);
                    GUI.color = oldColor;
                }

                // Draw gender icon
                if (Main.Settings.ShowGender)
                {
                    GUI.color = cache.GenderColor;
                    // Male picks the male icon, Female the female icon, and any other gender the
                    // neutral icon.
                    GUI.DrawTexture(cache.GenderRect, cache.Gender == Gender.Male ? Main.male : cache.Gender == Gender.Female ? Main.female : Main.neut, ScaleMode.ScaleToFit);
                    GUI.color = oldColor;
                }

                // Draw relation icon
                if (Main.Settings.RelationIcon)
                {
                    // Relation icons stack downward, each row one pixel taller than the icon; with
                    // an icon height of 10 the offsets are 0, 11 and 22.
                    Rect r = cache.RelationRect;
                    float h = 0f; // Shift along y/h
                    float rowHeight = cache.RelationRect.height + 1;
                    foreach (long id in cache.LoveRelations)
                    {
                        // Every id in cache.LoveRelations must exist in Main.LoveRelations, since
                        // the dictionary indexer throws on a missing key.
                        LoveRelation l = Main.LoveRelations[id];
                        Rect iconRect = h == 0f ? r : new Rect(r.x, r.y + h, r.width, r.height);
                        GUI.color = l.Color.ToTransparent(cache.EntryRectAlpha);
                        // Spouse relations use the rings icon and every other relation def uses
                        // the heart, tinted by the relation color at the entry's alpha.
                        GUI.DrawTexture(iconRect, l.Def == PawnRelationDefOf.Spouse ? Main.rings : Main.heart, ScaleMode.ScaleToFit);

                        h += rowHeight; //shift next texture
                    }
                    GUI.color = oldColor;
                }

                // Draw break level indicator on top
                if (top)
                {
                    GUI.color = cache.MoodColor;
                    if (!Main.TextureCache.ContainsKey(cache.SmallerRect))
                    {
                        Main.TextureCache.Add(cache.SmallerRect, new TextureCache());
                    }
                    Texture2D tex = Main.TextureCache[cache.SmallerRect].CreateBox(ref cache.SmallerRect, ref cache.Thickness);
                    GUI.DrawTexture(cache.SmallerRect, tex);
                    GUI.color = oldColor;
                }

            }

            // Draw label box
            if (drawPortrait || hidingMode >= HidingMode.ShowNameAndBox)
            {
                if (cache.ShowExpanded)
                {
                    if (Main.Settings.AltLabel)
                    {
                        // The alternative label draws from rectangles precomputed in the cache
                        // instead of computing them from the pawn.
                        GenMapUI2.DrawPawnLabel(cache);
                    }
                    else
                    {
                        GenMapUI.DrawPawnLabel(colonist, cache.LabelPos, cache.EntryRectAlpha, cache.LabelWidth, Main.pawnLabelsCache);
                        // The stock label call can leave another font active, so the font is put
                        // back to Small for later GUI code.
                        Text.Font = GameFont.Small;
                    }
                }
            }

            // Draw weapon icon
            if (cache.ShowWeapon)
            {
                DrawColonistBarWeaponIcon(ref cache.WeaponRect, cache.WeaponTexture, ref cache.WeaponColour);
            }

            // GUI color is reset to white before the optional add-on draw calls so they start from
            // a neutral tint.
            GUI.color = Color.white;

            // If BadgeActive, means "Colony Badges" are running
            if (Main.BadgeActive)
            {
                // Invoked by reflection on a static method with boxed arguments; the Rect and
                // bools are passed as copies, so changes made by that method do not reach this
                // draw.
                Main.BadgePatchMethod.Invoke(null, new object[] { rect, colonist, pawnMap, highlight, reordering });
            }

            // If JIBActive, means "More Info" is running
            if (Main.JIBActive)
            {
                Main.JIBPatchMethod.Invoke(null, new object[] { rect, colonist, pawnMap, highlight, reordering });
            }

            return false;
        }

        // Copypasted - it's still internal anyway
        private static void DrawIcons(ref Rect rect, MoodCache cache)
        {
            // Icons share the available width: for example, with an area width of 30, a max size
            // of 20 and 2 icons, each is min(15, 20) = 15 before multiplying by Scale.
            float size = Mathf.Min(Main.BaseIconAreaWidth / cache.IconsToDraw.Count, Main.BaseIconMaxSize) * cache.Scale;
            // Icons start one pixel in from the left and sit one pixel above the entry's bottom
            // edge.
            Vector2 pos = new Vector2(rect.x + 1f, rect.yMax - size - 1);
            foreach (IconDrawCall drawCall in cache.IconsToDraw)
            {
                // A per-icon color overrides the cache's default icon color; null falls back to
                // cache.IconColor.
                GUI.color = drawCall.color ?? cache.IconColor;
                DrawIcon(drawCall.texture, ref pos, ref size, drawCall.tooltip);
                GUI.color = Color.white;
            }
        }

        // Copypasted - internal
        private static void DrawIcon(Texture2D icon, ref Vector2 pos, ref float iconSize, string tooltip)
        {
            Rect rect = new Rect(pos.x, pos.y, iconSize, iconSize);
            GUI.DrawTexture(rect, icon);
            if (tooltip != null)
            {
                TooltipHandler.TipRegion(rect, tooltip);
            }
            // pos is passed by ref, so moving x by the icon size places the next icon directly to
            // the right.
            pos.x += iconSize;
        }

        // Copypasted - internal
        private static void DrawSelectionOverlayOnGUI(Pawn colonist, ref Rect rect, MoodCache cache)
        {
            var thing = (Thing)colonist;
            // A dead colonist's selection is tracked on its corpse, so bracket positions are
            // computed for the corpse.
            if (colonist.Dead)
            {
                thing = colonist.Corpse;
            }
            // The bracket texture is shown at 0.4 of its size times the cache scale; the computed
            // positions go into the shared Main.bracketLocs buffer, which the next call draws.
            float selectedTexScale = 0.4f * cache.Scale;
            Vector2 size = new Vector2(SelectionDrawerUtility.SelectedTexGUI.width * selectedTexScale, SelectionDrawerUtility.SelectedTexGUI.height * selectedTexScale);
            SelectionDrawerUtility.CalculateSelectionBracketPositionsUI(Main.bracketLocs, thing, rect, SelectionDrawer.SelectTimes, size, 20 * cache.Scale);
            DrawSelectionOverlayOnGUI(ref Main.bracketLocs, ref selectedTexScale);
        }

        // Copypasted - internal
        private static void DrawCaravanSelectionOverlayOnGUI(Caravan caravan, ref Rect rect, MoodCache cache)
        {
            float selectedTexScale = 0.4f * cache.Scale;
            Vector2 size = new Vector2(SelectionDrawerUtility.SelectedTexGUI.width * selectedTexScale, SelectionDrawerUtility.SelectedTexGUI.height * selectedTexScale);
            // Uses the world view's selection times because caravans are selected on the world
            // map.
            SelectionDrawerUtility.CalculateSelectionBracketPositionsUI(Main.bracketLocs, caravan, rect, WorldSelectionDrawer.SelectTimes, size, 20 * cache.Scale);
            DrawSelectionOverlayOnGUI(ref Main.bracketLocs, ref selectedTexScale);
        }

        // Copypasted - internal
        private static void DrawSelectionOverlayOnGUI(ref Vector2[] bracketLocs, ref float selectedTexScale)
        {
            // Draws four corner brackets rotated 90, 180, 270 and 360 degrees; bracketLocs must
            // hold at least four positions.
            int angle = 90;
            for (int index = 0; index < 4; ++index)
            {
                Widgets.DrawTextureRotated(bracketLocs[index], SelectionDrawerUtility.SelectedTexGUI, angle, selectedTexScale);
                angle += 90;
            }
        }

        // Copypasted - internal
        private static void DrawColonistBarWeaponIcon(ref Rect rect, Texture weaponIcon, ref Color color)
        {
            // GUI color and matrix are saved and restored so the weapon tint does not affect later
            // drawing.
            Matrix4x4 matrix = GUI.matrix;
            Color c = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, weaponIcon);
            GUI.color = c;
            GUI.matrix = matrix;
        }
    }
}
