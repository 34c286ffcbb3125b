/*
 * Holds one love relation between two colonists, with its def, icon color and Exists flag, keyed
 * by Id built from both pawns' thingIDNumber.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
    public class LoveRelation
    {
        public long Id => Main.IntsToLong(Colonist1.thingIDNumber, Colonist2.thingIDNumber);

        public Pawn Colonist1;
        public Pawn Colonist2;
        public PawnRelationDef Def;
        public Color Color;
        public bool Exists;
    }
}
