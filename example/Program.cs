// Plays the game's part: loads the mod from the repository's root, sets up a map with colonists and draws the
// colonist bar through the game's drawer, which Harmony hands to the mod; then prints what was drawn.
using System;
using System.Collections.Generic;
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
// Each run starts from the default settings.
if (Directory.Exists(GenFilePaths.ConfigFolderPath))
{
    Directory.Delete(GenFilePaths.ConfigFolderPath, true);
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

// The player opens Options > Mod Settings: each frame draws the page; a click is an event at a point of a control
// that the frame before drew.
var mod = LoadedModManager.GetMod<MoodPatchMod>();
List<GUI.DrawCall> Frame(Event input)
{
    GUI.Drawn.Clear();
    Event.current = input;
    mod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 2000f));
    Event.current = new Event();
    return GUI.Drawn.ToList();
}
List<GUI.DrawCall> Click(List<GUI.DrawCall> frame, string label, float at)
{
    var rect = frame.First(c => c.What == label).Rect;
    return Frame(new Event { type = EventType.MouseDown, mousePosition = new Vector2(rect.x + rect.width * at, rect.center.y) });
}
var page = Click(Click(Click(Frame(new Event()), "Relationship Icon", 0.5f), "Extreme Break Color", 0.5f), "B", 0.8f);
Console.WriteLine("== Settings page: clicked Relationship Icon, Extreme Break Color and its B slider at 80% ==");
Console.WriteLine($"Relationship Icon: {Main.Settings.RelationIcon}; Extreme Break Color: {Main.Settings.Extreme}");
Main.Settings.Write();
DrawBar("Colonist bar after the settings page");
Console.WriteLine($"Settings file: {LoadedModManager.GetSettingsFilename(mod.Content.PackageId, typeof(MoodPatchSettings))}");
