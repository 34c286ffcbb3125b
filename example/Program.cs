// Plays the game's part: loads the mod from the repository's root, sets up a map with colonists and draws the
// colonist bar through the game's drawer, which Harmony hands to the mod; then prints what was drawn.
using System;
using System.IO;
using System.Linq;
using ColoredMoodBar13;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

var root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
{
    root = Path.GetDirectoryName(root);
}
LoadedModManager.LoadAllActiveMods(new ModContentPack(root, typeof(MoodPatchMod).Assembly));

var map = new Map();
Find.CurrentMap = map;
Pawn Colonist(int id, string name, float mood)
{
    var pawn = new Pawn { thingIDNumber = id, LabelShortCap = name, gender = Gender.Female, Faction = new Faction { IsPlayer = true } };
    pawn.needs.mood.CurLevel = mood;
    return pawn;
}
var ann = Colonist(1, "Ann", 0.95f);
var bob = Colonist(2, "Bob", 0.3f);
bob.gender = Gender.Male;
bob.health.hediffSet.hediffs.Add(new HediffWithComps { def = new HediffDef { defName = "Flu", makesImmunity = true }, Severity = 0.6f, comps = { new HediffComp_Immunizable { Immunity = 0.4f } } });
bob.health.hediffSet.BleedRateTotal = 10f;
bob.jobs.curJob = new Job { def = JobDefOf.FleeAndCower };
var cy = Colonist(3, "Cy", 0.04f);
cy.MentalStateDef = new MentalStateDef { label = "berserk", IsAggro = true };
cy.relations.AddDirectRelation(PawnRelationDefOf.Spouse, ann);
cy.health.hediffSet.hediffs.Add(new Hediff { def = HediffDefOf.Hypothermia, CurStageIndex = 3 });
var colonists = new[] { ann, bob, cy };

void DrawBar(string title)
{
    Console.WriteLine($"== {title} ==");
    var drawer = new ColonistBarColonistDrawer();
    for (var i = 0; i < colonists.Length; i++)
    {
        GUI.Drawn.Clear();
        drawer.DrawColonist(new Rect(24f + i * 72f, 8f, 48f, 48f), colonists[i], map, false, false);
        Console.WriteLine($"{colonists[i].LabelShortCap} (mood {colonists[i].needs.mood.CurLevel}):");
        foreach (var call in GUI.Drawn)
        {
            Console.WriteLine($"  {call}");
        }
    }
}

DrawBar("Colonist bar");
