// Stand-ins for three other mods that no registry serves: Colony Groups, Pawn Badges and Job In Bar,
// with only the members the mod reaches by name. What they draw goes to GUI.Drawn like the game's draws.
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

namespace TacticalGroups
{
    public static class TacticalGroupsSettings
    {
        public static float PawnBoxHeight = 46f;
        public static float PawnCameraOffsetZ = 0f;
        public static float PawnScale = 1f;
    }

    // Colony Groups' own colonist bar drawer.
    public class TacticalGroups_ColonistBarColonistDrawer
    {
        public static Vector3 PawnTextureCameraOffset = new Vector3(0f, 0f, 0.3f);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawColonist(Rect rect, Pawn colonist, Map pawnMap, bool highlight, bool reordering) =>
            GUI.DrawTexture(rect, ColonistBar.BGTex);
    }

    // A group window, whose colonists are drawn one by one.
    public class ColonistGroup
    {
        public bool ShowExpanded;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawColonist(Rect rect, Pawn colonist, Map pawnMap, bool reordering) =>
            GUI.DrawTexture(rect, ColonistBar.BGTex);
    }

    public class TacticalColonistBar
    {
        public bool EntriesDirty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MarkColonistsDirty() => EntriesDirty = true;
    }
}

namespace RR_PawnBadge
{
    public static class RimWorld_ColonistBarColonistDrawer_DrawColonist
    {
        private static readonly Texture2D Badge = ContentFinder<Texture2D>.Get("UI/Icons/Badge");

        // Draws the colonist's badge in the entry's top right corner.
        public static void Postfix(Rect rect, Pawn colonist, Map pawnMap, bool highlight, bool reordering) =>
            GUI.DrawTexture(new Rect(rect.xMax - 12f, rect.y, 12f, 12f), Badge);
    }
}

namespace JobInBar
{
    public static class ColonistBarColonistDrawer_DrawColonist_Patch
    {
        // Writes the colonist's current job under the name label.
        public static void Postfix(Rect rect, Pawn colonist, Map pawnMap, bool highlight, bool reordering)
        {
            if (colonist.CurJob != null)
            {
                GUI.Label(new Rect(rect.x, rect.yMax + 12f, rect.width, 12f), colonist.CurJob.def.defName, Text.CurFontStyle);
            }
        }
    }
}
