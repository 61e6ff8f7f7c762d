/*
 * Drives the mod end to end through the example host. The static constructor wipes UserData,
 * redirects the console into a buffer and loads the mod; each test then raises a level, places the
 * player, and presses or types into menu elements by path. Results are read back three ways: from
 * the JSON files the mod writes under UserData/CustomSpawnPoints, from menu labels, and from the
 * notification and log lines in the captured output. Each test uses its own barcode so that files
 * do not collide, and the instance constructor clears the output and the player.
 */
using System;
using System.IO;
using System.Text.Json;
using BoneLib;
using TeleportToMapExample;
using TeleportToMapMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TeleportToMapTests
{
    /// <summary>
    /// The mod keeps its state in static fields, so it is loaded once, as the example host loads
    /// it, and the tests run one after another, each on a level of its own. Menu paths are the
    /// example's: 1 is the mod's page, 1.2 Map Presets, 1.3 Quick Teleport, 1.4.N Slot N.
    /// </summary>
    public class ModTests
    {
        /// <summary>
        /// Holds every console line. The instance constructor empties it, so Contains and
        /// DoesNotContain see only the current test's output.
        /// </summary>
        private static readonly StringWriter _output = new StringWriter();
        private static readonly string _saveDirectory = Path.Combine("UserData", "CustomSpawnPoints");
        /// <summary>
        /// Taken right after loading, because later tests relabel these same elements and test
        /// order is not fixed.
        /// </summary>
        private static readonly string _labelsAfterLoad;

        static ModTests()
        {
            // Starting without UserData means the InitScene file is created fresh rather than read
            // from an earlier run.
            if (Directory.Exists("UserData"))
            {
                Directory.Delete("UserData", true);
            }
            Console.SetOut(_output);
            Program.LoadMod("InitScene");
            _labelsAfterLoad = Label("1.1") + " | " + Label("1.2.2") + " | " + Label("1.3.1");
        }

        public ModTests()
        {
            _output.GetStringBuilder().Clear();
            // Cleared so that a test which places no player sees none, and so the next "player"
            // command builds new rig objects.
            Player.RigManager = null;
            Player.PhysicsRig = null;
        }

        private static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Execute(line);
            }
        }

        private static string Label(string path)
        {
            return Program.Find(path).ElementName;
        }

        private static string FilePath(string key)
        {
            return Path.Combine(_saveDirectory, key + ".json");
        }

        private static MapStorage Stored(string key)
        {
            return JsonSerializer.Deserialize<MapStorage>(File.ReadAllText(FilePath(key)));
        }

        private static void Store(string key, MapStorage storage)
        {
            File.WriteAllText(FilePath(key), JsonSerializer.Serialize(storage));
        }

        [Fact]
        public void LoadingTheModMakesTheFolderLoadsTheActiveSceneAndBuildsTheMenu()
        {
            Assert.Equal(3, Stored("InitScene").Presets.Count);
            Assert.Equal("Teleport To Map (10)", Label("1"));
            Assert.Equal("Map: InitScene | * [Preset 1] (Active) | [1] (Empty)", _labelsAfterLoad);
        }

        [Fact]
        public void LevelLoadCreatesTheLevelsStorageKeyedByBarcode()
        {
            Run("level LevelScene map.level Level Two");
            MapStorage stored = Stored("map.level");
            Assert.Equal(("map.level", "Level Two", 3), (stored.MapBarcode, stored.MapTitle, stored.Presets.Count));
            Assert.Equal("Map: Level Two", Label("1.1"));
        }

        [Fact]
        public void ExistingFileIsLoadedWithTheCurrentLevelsKeyAndTitle()
        {
            // Presets = { ... } adds to the list the constructor fills rather than replacing it,
            // so Mine follows the constructor's presets. The expected count of 4 and
            // ActivePresetIndex 3 selecting Mine both rest on that, and saving with 1.5 must
            // replace the stale barcode and title.
            Store("map.existing", new MapStorage("elsewhere", "Old Title") { Presets = { new MapPresetData("Mine") }, ActivePresetIndex = 3 });
            Run("level ExistingScene map.existing New Title");
            Assert.Equal("Active: Mine", Label("1.2.1"));
            Run("click 1.5");
            MapStorage stored = Stored("map.existing");
            Assert.Equal(("map.existing", "New Title", 4), (stored.MapBarcode, stored.MapTitle, stored.Presets.Count));
        }

        [Fact]
        public void UnreadableOrPresetLessFileIsReplacedByThreePresets()
        {
            // One file is not JSON, and the other parses but has no presets; both should come back
            // with three presets.
            File.WriteAllText(FilePath("map.broken"), "not json");
            File.WriteAllText(FilePath("map.empty"), "{\"Presets\":[]}");
            Run("level BrokenScene map.broken", "level EmptyScene map.empty");
            Assert.Equal(3, Stored("map.broken").Presets.Count);
            Assert.Equal(3, Stored("map.empty").Presets.Count);
            Assert.Contains("[Error] [SpawnPoinSetMap] Error reading file", _output.ToString());
        }

        [Fact]
        public void LevelKeyFallsBackToSceneNameThenDefaultMapAndTitleToBarcode()
        {
            // Without a barcode, the scene name serves as both the file key and the title.
            Run("level FallbackScene");
            Assert.True(File.Exists(FilePath("FallbackScene")));
            Assert.Equal("Map: FallbackScene", Label("1.1"));
            // With a barcode but no title, the barcode is shown as the title.
            Run("level TitleScene map.untitled");
            Assert.Equal("Map: map.untitled", Label("1.1"));
            // An unnamed scene and an empty LevelInfo leave no name at all, so DefaultMap is
            // expected.
            SceneManager.SetActiveScene(new Scene());
            Hooking.RaiseLevelLoaded(new LevelInfo());
            Assert.Equal("Map: DefaultMap", Label("1.1"));
        }

        [Fact]
        public void LevelKeyWithSpacesOrInvalidCharactersBecomesASafeFileName()
        {
            // The space and the slash each become an underscore, so "odd map/one" is saved as
            // odd_map_one.json.
            Hooking.RaiseLevelLoaded(new LevelInfo { barcode = "odd map/one", title = "Odd" });
            Assert.True(File.Exists(FilePath("odd_map_one")));
        }

        [Fact]
        public void SaveCurrentPositionStoresTheFeetAndTheFlattenedHeadFacing()
        {
            // The head facing (0, 0.5, -1) loses its Y and is normalized; (0, 0, -1) already has
            // length 1, so that is the saved facing. The feet at (1, 2, 3) give the position.
            Run("level SaveScene map.save", "player 1 2 3 0 0.5 -1", "click 1.4.1.4");
            SpawnPointData point = Stored("map.save").Presets[0].Points[0];
            Assert.Equal((true, 1f, 2f, 3f), (point.IsSet, point.X, point.Y, point.Z));
            Assert.Equal((0f, 0f, -1f), (point.FwdX, point.FwdY, point.FwdZ));
            Assert.Equal("Slot 1: Point 1 [SET]", Label("1.4.1.1"));
            Assert.Equal("Pos: (1.0, 2.0, 3.0)", Label("1.4.1.2"));
            Assert.Contains("[Information] Point Saved!", _output.ToString());
        }

        [Fact]
        public void SavePositionFallsBackToPelvisThenRigAndKeepsForwardForAnUpwardHead()
        {
            Run("level FallbackSaveScene map.fallbacks", "player 4 4 4 0 1 0");
            // With the feet gone, the pelvis is used, and the saved Y of 1.15 is 0.85 below the
            // pelvis. The straight-up head (0, 1, 0) flattens to zero length, so world forward (0,
            // 0, 1) is expected.
            Player.PhysicsRig.feet = null;
            Player.PhysicsRig.m_pelvis = new Transform { position = new Vector3(5f, 2f, 7f) };
            Run("click 1.4.1.4");
            // With no physics rig at all, the rig transform's position and facing are expected,
            // with the facing keeping its Y of 0.6.
            Player.PhysicsRig = null;
            Player.RigManager.transform.forward = new Vector3(0f, 0.6f, 0.8f);
            Run("click 1.4.2.4");
            MapPresetData preset = Stored("map.fallbacks").Presets[0];
            Assert.Equal((5f, 7f, 0f, 0f, 1f), (preset.Points[0].X, preset.Points[0].Z, preset.Points[0].FwdX, preset.Points[0].FwdY, preset.Points[0].FwdZ));
            Assert.Equal(1.15, preset.Points[0].Y, 4);
            Assert.Equal((4f, 4f, 4f, 0.6f, 0.8f), (preset.Points[1].X, preset.Points[1].Y, preset.Points[1].Z, preset.Points[1].FwdY, preset.Points[1].FwdZ));
        }

        [Fact]
        public void SaveWithoutPlayerNotifiesAnErrorAndSavesNothing()
        {
            // No "player" command ran, so RigManager is still null from the constructor.
            Run("level NoPlayerScene map.noplayer", "click 1.4.1.4");
            Assert.Contains("[Error] Error: Player RigManager not found!", _output.ToString());
            Assert.False(Stored("map.noplayer").Presets[0].Points[0].IsSet);
        }

        [Fact]
        public void TeleportMovesTheRigToTheSavedPointAndFacing()
        {
            // Saves at (1, 2, 3) facing (0, 0, -1), moves to (9, 9, 9) facing +X, and then Quick
            // Teleport slot 1 must restore both position and facing.
            Run("level TeleportScene map.teleport", "player 1 2 3 0 0 -1", "click 1.4.1.4", "player 9 9 9 1 0 0", "click 1.3.1");
            Assert.Equal((new Vector3(1f, 2f, 3f), new Vector3(0f, 0f, -1f)), (Player.RigManager.transform.position, Player.RigManager.transform.forward));
            Run("player 9 9 9", "click 1.4.1.3");
            Assert.Equal(new Vector3(1f, 2f, 3f), Player.RigManager.transform.position);
            Assert.Contains("[Information] Teleported!: Moved to: Point 1", _output.ToString());
        }

        [Fact]
        public void TeleportWithANearZeroFacingFacesWorldForward()
        {
            MapStorage storage = new MapStorage("map.zerofacing", "Zero");
            SpawnPointData point = storage.Presets[0].Points[0];
            (point.IsSet, point.X, point.FwdX, point.FwdY, point.FwdZ) = (true, 6f, 0.01f, 0f, 0f);
            Store("map.zerofacing", storage);
            Run("level ZeroScene map.zerofacing", "player 0 0 0", "click 1.3.1");
            Assert.Equal((new Vector3(6f, 0f, 0f), Vector3.forward), (Player.RigManager.transform.position, Player.RigManager.transform.forward));
        }

        [Fact]
        public void RenameAndQuickNameLabelThePoint()
        {
            // Renaming writes the file at once, before any position is stored.
            Run("level NameScene map.name", "type 1.4.2.5 Roof Top");
            Assert.Equal("Roof Top", Stored("map.name").Presets[0].Points[1].Name);
            Run("player 0 0 0", "click 1.4.2.4");
            Assert.Equal("[2] Roof Top", Label("1.3.2"));
            // Quick name 3 under slot 2 gives Sniper, which replaces the typed name in both the
            // label and the file.
            Run("click 1.4.2.6.3");
            Assert.Equal("Slot 2: Sniper [SET]", Label("1.4.2.1"));
            Assert.Equal("Sniper", Stored("map.name").Presets[0].Points[1].Name);
        }

        [Fact]
        public void BlankNamesAreIgnored()
        {
            // Both type commands carry no text, so Enter receives an empty string.
            Run("level BlankScene map.blank", "type 1.4.1.5", "type 1.2.11");
            MapPresetData preset = Stored("map.blank").Presets[0];
            Assert.Equal(("Preset 1", "Point 1"), (preset.Name, preset.Points[0].Name));
            Assert.DoesNotContain("Renamed", _output.ToString());
        }

        [Fact]
        public void ClearPointUnsetsItRestoresItsNameAndTeleportRefusesIt()
        {
            Run("level ClearScene map.clear", "player 1 1 1", "click 1.4.1.4", "click 1.4.1.6.1", "click 1.4.1.7", "player 5 5 5", "click 1.3.1");
            SpawnPointData point = Stored("map.clear").Presets[0].Points[0];
            Assert.Equal((false, "Point 1"), (point.IsSet, point.Name));
            Assert.Equal(("[1] (Empty)", "Status: Not Set"), (Label("1.3.1"), Label("1.4.1.2")));
            Assert.Contains("[Warning] Slot Empty", _output.ToString());
            Assert.Equal(new Vector3(5f, 5f, 5f), Player.RigManager.transform.position);
        }

        [Fact]
        public void PresetsAreSelectedAddedAndRenamed()
        {
            // Preset N's button is 1.2.(N+1), so 1.2.3 picks Preset 2, which is stored as
            // zero-based index 1.
            Run("level PresetScene map.presets", "click 1.2.3");
            Assert.Equal(("Active: Preset 2", 1), (Label("1.2.1"), Stored("map.presets").ActivePresetIndex));
            // Adding a preset makes it active: with three presets it becomes index 3 with button
            // 1.2.5, while 1.2.6 shows slot 5 of the eight as empty.
            Run("click 1.2.10", "type 1.2.11 Upper Floor");
            MapStorage stored = Stored("map.presets");
            Assert.Equal((4, 3, "Upper Floor"), (stored.Presets.Count, stored.ActivePresetIndex, stored.Presets[3].Name));
            Assert.Equal(("* [Upper Floor] (Active)", "  [Preset 2]", "- [Slot 5 Empty] -"), (Label("1.2.5"), Label("1.2.3"), Label("1.2.6")));
        }

        [Fact]
        public void PresetButtonsWithoutPresetDoNothingAndAddStopsAtEight()
        {
            // 1.2.9 is the button for preset 8, which does not exist yet.
            Run("level LimitScene map.limit", "click 1.2.9");
            Assert.Equal("Active: Preset 1", Label("1.2.1"));
            Assert.DoesNotContain("Preset Activated", _output.ToString());
            // Starting from three presets, five adds reach eight and the sixth is refused with the
            // warning.
            for (int i = 0; i < 6; i++)
            {
                Run("click 1.2.10");
            }
            Assert.Equal((8, 7), (Stored("map.limit").Presets.Count, Stored("map.limit").ActivePresetIndex));
            Assert.Contains("[Warning] Limit Reached: Maximum 8 presets per map!", _output.ToString());
        }

        [Fact]
        public void MapInfoNotifiesTheMapAndActivePreset()
        {
            Run("level InfoScene map.info Info Map", "click 1.1");
            Assert.Contains("[Information] Map Info: Map: Info Map | Active Preset: Preset 1", _output.ToString());
        }

        [Fact]
        public void SaveAllWritesTheFileAndReloadReadsItsEdits()
        {
            Run("level DiskScene map.disk");
            // Deleting the file shows that Save All (1.5) writes it again from memory.
            File.Delete(FilePath("map.disk"));
            Run("click 1.5");
            MapStorage stored = Stored("map.disk");
            (stored.Presets[0].Points[0].Name, stored.Presets[0].Points[0].IsSet) = ("Edited", true);
            Store("map.disk", stored);
            // Reload (1.6) must pick up the edit made directly to the file.
            Run("click 1.6");
            Assert.Equal("[1] Edited", Label("1.3.1"));
            Assert.Contains("[Information] Reloaded", _output.ToString());
        }

        [Fact]
        public void GetActivePresetRepairsEmptyPresetsAndAnOutOfRangeIndex()
        {
            // Null presets with index 2 get one default preset and index 0. Index 5 on a filled
            // list is reset to 0 and gives the first preset.
            MapStorage empty = new MapStorage { Presets = null, ActivePresetIndex = 2 };
            Assert.Equal(("Preset 1", 1, 0), (empty.GetActivePreset().Name, empty.Presets.Count, empty.ActivePresetIndex));
            MapStorage outOfRange = new MapStorage("map", "Map") { ActivePresetIndex = 5 };
            Assert.Same(outOfRange.Presets[0], outOfRange.GetActivePreset());
            Assert.Equal(0, outOfRange.ActivePresetIndex);
        }
    }
}
