using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh start of the game for each test, as a new player process: the scene is dropped, the
    /// game's static state set back, and PlayerPrefs kept in a file of the test's own.
    /// </summary>
    public static class World
    {
        public static Driver Start(string prefsPath = null, int width = 1920, int height = 1080)
        {
            Host.Reset();
            Screen.width = width;
            Screen.height = height;
            foreach (var assembly in new[] { typeof(DWTD4.Game).Assembly, typeof(AudioController).Assembly })
                foreach (var type in assembly.GetTypes().SelectMany(t => new[] { t, t.BaseType }).Where(t => t != null && !t.ContainsGenericParameters).Distinct())
                    ResetStatics(type);
            PlayerPrefs.Path = prefsPath ?? NewPrefsPath();
            UnityEngine.Random.InitState(1);
            return new Driver();
        }

        /// <summary>A PlayerPrefs file holding the given keys and values, as a player's earlier runs left it.</summary>
        public static string Prefs(params (string key, object value)[] entries)
        {
            string path = NewPrefsPath();
            File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(entries.ToDictionary(e => e.key, e => e.value)));
            return path;
        }

        /// <summary>Ratings for the first levels of season 0, sketchbook 0, and more saved values.</summary>
        public static (string, object)[] Rated(int levels, int stars = 3, params (string, object)[] more) =>
            Enumerable.Range(0, levels).Select(i => ($"StarRating_0_0_{i}", (object)stars)).Concat(more).ToArray();

        public static string NewPrefsPath() => Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

        static Dictionary<FieldInfo, object> initialValues;

        /// <summary>
        /// Fields go back to their values before the first game ran, with new empty collections.
        /// </summary>
        static void ResetStatics(Type type)
        {
            if (type.Assembly != typeof(DWTD4.Game).Assembly && type.Assembly != typeof(AudioController).Assembly) return;
            initialValues ??= new Dictionary<FieldInfo, object>();
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                if (!initialValues.ContainsKey(f))
                {
                    object value = f.GetValue(null);
                    initialValues[f] = f.FieldType.IsValueType || value == null || value is Delegate ? value : value.GetType();
                }
                object initial = initialValues[f];
                f.SetValue(null, initial is Type collection ? Activator.CreateInstance(collection) : initial);
            }
        }

        /// <summary>A new game with the given saved progress, in its current level after Tap to play.</summary>
        public static Driver InLevel(params (string key, object value)[] prefs)
        {
            var game = Start(Prefs(prefs));
            game.Do("click TapToPlay", "wait 1");
            return game;
        }

        /// <summary>Plays the nth level of the first sketchbook, unlocked by hand.</summary>
        public static Driver PlayLevel(int n)
        {
            var game = InLevel(("SketchbookUnlocked_0_0", 1));
            game.Do("click Restart", $"click LevelButton {n}", "wait 1");
            return game;
        }

        /// <summary>Runs lines as the start program does; the last report is returned.</summary>
        public static string Do(this Driver driver, params string[] lines)
        {
            string report = "";
            foreach (var line in lines) report = driver.Run(line);
            return report;
        }

        public static void NoErrors() =>
            Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
    }
}
