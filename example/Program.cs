// Plays the host's part: the loader that finds and starts the mod, and the game that loads
// levels and places the player, driven by commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TeleportToMapExample
{
    /// <summary>
    /// Acts as the host. Main loads the mod once and then runs each input line through Execute; the
    /// tests call LoadMod, Execute and Find directly with the same command strings.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The optional first argument becomes the active scene the mod sees while it
            // initializes. With no argument the scene name is empty.
            LoadMod(args.Length > 0 ? args[0] : "");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A failing command, such as a missing word, a bad number or the wrong kind of
                // element, is reported, and the loop goes on to the next line.
                try
                {
                    Execute(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Cannot run '{line}': {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Loads the mod as the loader does: the MelonInfo attribute of the mod's assembly names
        /// the class to create.
        /// </summary>
        public static void LoadMod(string activeScene)
        {
            SceneManager.SetActiveScene(new Scene { name = activeScene });
            // The mod's class is never named here. The assembly's MelonInfo attribute supplies the
            // type, which is created through its parameterless constructor and then initialized.
            Assembly assembly = Assembly.Load(new AssemblyName("TeleportToMap"));
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            Console.WriteLine($"Loading {info.Name} v{info.Version}");
            MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.OnInitializeMelon();
        }

        public static void Execute(string line)
        {
            // Repeated spaces yield no empty words, so a blank or all-space line does nothing.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            switch (words[0])
            {
                case "level":
                    // For "level LevelScene map.level Level Two" the scene is LevelScene, the
                    // barcode is map.level and the title is "Level Two". A missing barcode or
                    // title becomes an empty string.
                    SceneManager.SetActiveScene(new Scene { name = words[1] });
                    Hooking.RaiseLevelLoaded(new LevelInfo { barcode = words.Length > 2 ? words[2] : "", title = string.Join(" ", words.Skip(3)) });
                    break;
                case "player":
                    // Invariant culture parses "0.5" the same way in every locale. Fewer than
                    // three numbers fail in PlacePlayer.
                    PlacePlayer(words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray());
                    break;
                case "where":
                    Transform rig = Player.RigManager.transform;
                    Console.WriteLine($"Rig at {Format(rig.position)} facing {Format(rig.forward)}");
                    break;
                case "menu":
                    // Without a path the root page is listed; with one, the path must lead to a
                    // page. Each printed entry starts with its full path, such as "1.2", so it can
                    // be passed straight to click or type, and " >" marks a page.
                    Page page = words.Length > 1 ? (Page)Find(words[1]) : Page.Root;
                    string prefix = words.Length > 1 ? words[1] + "." : "";
                    for (int i = 0; i < page.Elements.Count; i++)
                    {
                        Element element = page.Elements[i];
                        Console.WriteLine($"{prefix}{i + 1} {element.ElementName}{(element is Page ? " >" : "")}");
                    }
                    break;
                case "click":
                    ((FunctionElement)Find(words[1])).Press();
                    break;
                case "type":
                    ((StringElement)Find(words[1])).Enter(string.Join(" ", words.Skip(2)));
                    break;
                default:
                    Console.WriteLine($"Unknown command: {words[0]} (level, player, where, menu, click, type)");
                    break;
            }
        }

        /// <summary>
        /// Finds an element by the 1-based positions of the elements from the root page down,
        /// joined by dots.
        /// </summary>
        public static Element Find(string path)
        {
            // For "1.4.2" the walk takes the root's 1st element, then that page's 4th, then its
            // 2nd. Every step but the last must land on a page, and a position of 0 or past the
            // end throws.
            Element element = Page.Root;
            foreach (string position in path.Split('.'))
            {
                element = ((Page)element).Elements[int.Parse(position) - 1];
            }
            return element;
        }

        private static void PlacePlayer(float[] values)
        {
            // The first placement creates a rig with feet and head but no pelvis. Later placements
            // move the same objects until something sets them back to null.
            if (Player.RigManager == null)
            {
                Player.RigManager = new RigManager();
                Player.PhysicsRig = new PhysicsRig { feet = new GameObject(), m_head = new Transform() };
            }
            Vector3 position = new Vector3(values[0], values[1], values[2]);
            Player.RigManager.transform.position = position;
            Player.PhysicsRig.feet.transform.position = position;
            // A facing is applied only when six numbers are given, and the head's forward is
            // stored as typed.
            if (values.Length >= 6)
            {
                Player.PhysicsRig.m_head.forward = new Vector3(values[3], values[4], values[5]);
            }
        }

        private static string Format(Vector3 v)
        {
            // Prints up to two decimals with trailing zeros dropped: 1.5 prints as 1.5 and 2 as 2.
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);
        }
    }
}
