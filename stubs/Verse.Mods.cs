// Stand-in for RimWorld's mod loading (Verse): the host constructs each Mod subclass with its ModContentPack, then runs
// the [StaticConstructorOnStartup] classes; settings are saved to and read from XML files in GenFilePaths.ConfigFolderPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly string PackageId;
        public readonly List<Assembly> assemblies;

        // Reads the package id from About/About.xml in the mod's root folder, as the game does.
        public ModContentPack(string rootDir, params Assembly[] assemblies)
        {
            RootDir = rootDir;
            PackageId = XDocument.Load(Path.Combine(rootDir, "About", "About.xml")).Root.Element("packageId").Value.ToLowerInvariant();
            this.assemblies = assemblies.ToList();
        }
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }

        public Mod(ModContentPack content)
        {
            Content = content;
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content.PackageId);
                modSettings.Mod = this;
            }
            return (T)modSettings;
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings
    {
        public Mod Mod;

        public virtual void ExposeData()
        {
        }

        public void Write() => LoadedModManager.WriteModSettings(Mod.Content.PackageId, this);
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// A Config folder next to the program here, not the game's config folder in the user's
        /// data.
        /// </summary>
        public static string ConfigFolderPath = Path.Combine(AppContext.BaseDirectory, "Config");
    }

    public static class ModsConfig
    {
        // The package ids of the active mods, as the host set them.
        public static readonly HashSet<string> ActiveModIds = new HashSet<string>();
        public static bool IsActive(string packageId) => ActiveModIds.Contains(packageId.ToLowerInvariant());
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
        private static readonly List<Mod> runningModClasses = new List<Mod>();

        // The game's start: constructs each Mod subclass of each mod, then runs the [StaticConstructorOnStartup] classes.
        public static void LoadAllActiveMods(params ModContentPack[] mods)
        {
            foreach (var mod in mods)
            {
                RunningMods.Add(mod);
                ModsConfig.ActiveModIds.Add(mod.PackageId);
                foreach (var type in mod.assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                {
                    runningModClasses.Add((Mod)Activator.CreateInstance(type, mod));
                }
            }
            foreach (var type in mods.SelectMany(m => m.assemblies).SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }

        public static T GetMod<T>() where T : Mod => runningModClasses.OfType<T>().FirstOrDefault();

        public static string GetSettingsFilename(string modIdentifier, Type settingsType) =>
            Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{modIdentifier}_{settingsType.Name}.xml");

        public static T ReadModSettings<T>(string modIdentifier) where T : ModSettings, new()
        {
            var settings = new T();
            var path = GetSettingsFilename(modIdentifier, typeof(T));
            if (File.Exists(path))
            {
                Scribe.Run(LoadSaveMode.LoadingVars, XDocument.Load(path).Root, settings);
            }
            return settings;
        }

        public static void WriteModSettings(string modIdentifier, ModSettings settings)
        {
            var root = new XElement("ModSettings");
            Scribe.Run(LoadSaveMode.Saving, root, settings);
            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            root.Save(GetSettingsFilename(modIdentifier, settings.GetType()));
        }
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;

        internal static void Run(LoadSaveMode runMode, XElement root, ModSettings settings)
        {
            mode = runMode;
            node = root;
            try
            {
                settings.ExposeData();
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
                node = null;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            // Every value is written here, even one equal to defaultValue; the game skips such a
            // value unless forceSave is set.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var element = Scribe.node.Element(label);
                value = element == null ? defaultValue : FromString<T>(element.Value);
            }
        }

        private static T FromString<T>(string text)
        {
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), text);
            }
            if (typeof(T) == typeof(Color))
            {
                var parts = text.Substring(5, text.Length - 6).Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return (T)(object)new Color(parts[0], parts[1], parts[2], parts[3]);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class ContentFinder<T> where T : class
    {
        private static readonly Dictionary<string, Texture2D> loaded = new Dictionary<string, Texture2D>();
        private static readonly string GameContent = Path.Combine(Path.GetDirectoryName(typeof(Mod).Assembly.Location), "Content");

        // Finds Textures/<itemPath>.png in a running mod's folder, then in the game's own content.
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (!loaded.TryGetValue(itemPath, out var texture))
            {
                var file = LoadedModManager.RunningMods.Select(m => m.RootDir).Append(GameContent)
                    .Select(root => Path.Combine(root, "Textures", itemPath + ".png")).FirstOrDefault(File.Exists);
                if (file == null)
                {
                    if (reportFailure)
                    {
                        Log.Error($"Could not load {typeof(T).Name} at {itemPath}");
                    }
                    return null;
                }
                // A PNG's width and height stand big-endian at bytes 16 and 20 of its header.
                var header = File.ReadAllBytes(file);
                texture = new Texture2D(header[18] << 8 | header[19], header[22] << 8 | header[23]) { name = itemPath };
                loaded[itemPath] = texture;
            }
            return texture as T;
        }
    }

    public static class Log
    {
        public static readonly List<string> Errors = new List<string>();
        public static void Error(string text)
        {
            Errors.Add(text);
            Console.Error.WriteLine(text);
        }
    }
}
