/*
 * Keeps per-level teleport points and lets the player save, name, clear and jump to them from
 * BoneMenu, persisting everything as one JSON file per level. Each level's MapStorage holds
 * several presets of MaxPoints slots, and the static _currentMapStorage is the single copy every
 * menu callback reads and changes. A level load picks a key, LoadMapStorage reads that key's file
 * or creates fresh storage, and RefreshMenuUI relabels the existing menu elements. Every editing
 * action follows the same order: change the active preset, call SaveMapStorage at once, then
 * RefreshMenuUI. BuildMenu runs once at start-up and fills the element lists that RefreshMenuUI
 * later walks by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BoneLib;
using BoneLib.BoneMenu;
using BoneLib.Notifications;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Il2CppSLZ.Marrow;

[assembly: MelonInfo(typeof(TeleportToMapMod.Main), "TeleportToMap", "1.0.0")]

namespace TeleportToMapMod
{
    /// <summary>
    /// One teleport slot, with position and facing kept as flat float properties so the JSON holds
    /// plain numbers. The default facing is (0, 0, 1), so a slot that has never been saved still
    /// has a non-zero direction.
    /// </summary>
    public class SpawnPointData
    {
        public string Name { get; set; } = "";
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float FwdX { get; set; }
        public float FwdY { get; set; } = 0.0f;
        public float FwdZ { get; set; } = 1.0f;
        /// <summary>
        /// While false, the coordinates are ignored: TeleportToSlot refuses the slot and the menu
        /// shows it as empty.
        /// </summary>
        public bool IsSet { get; set; }
        /// <summary>
        /// Set from 1 to MaxPoints by the constructor; the rest of the code finds slots by their
        /// list position, not by this value.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The parameterless constructor is what JsonSerializer uses when it rebuilds objects from
        /// a file.
        /// </summary>
        public SpawnPointData() { }

        public SpawnPointData(int index)
        {
            Index = index;
            Name = $"Point {index}";
            IsSet = false;
        }
    }

    /// <summary>
    /// A named set of slots; only one preset per level is active at a time.
    /// </summary>
    public class MapPresetData
    {
        public string Name { get; set; } = "Preset 1";
        /// <summary>
        /// A deserialized list can be shorter than MaxPoints, which is why every slot access
        /// elsewhere checks the index against Points.Count.
        /// </summary>
        public List<SpawnPointData> Points { get; set; } = new List<SpawnPointData>();

        public MapPresetData() { }

        /// <summary>
        /// Creates exactly MaxPoints unset slots, named "Point 1" to "Point 10".
        /// </summary>
        public MapPresetData(string name)
        {
            Name = name;
            Points = new List<SpawnPointData>();
            for (int i = 1; i <= Main.MaxPoints; i++)
            {
                Points.Add(new SpawnPointData(i));
            }
        }
    }

    /// <summary>
    /// The root object written to each level's JSON file.
    /// </summary>
    public class MapStorage
    {
        public string MapBarcode { get; set; } = "";
        public string MapTitle { get; set; } = "";
        public List<MapPresetData> Presets { get; set; } = new List<MapPresetData>();
        /// <summary>
        /// May be out of range after loading a file or an edit; GetActivePreset corrects it when it
        /// is read.
        /// </summary>
        public int ActivePresetIndex { get; set; } = 0;

        public MapStorage() { }

        /// <summary>
        /// New storage always starts with three empty presets, with the first one active.
        /// </summary>
        public MapStorage(string barcode, string title)
        {
            MapBarcode = barcode;
            MapTitle = title;
            ActivePresetIndex = 0;
            Presets = new List<MapPresetData>
            {
                new MapPresetData("Preset 1"),
                new MapPresetData("Preset 2"),
                new MapPresetData("Preset 3")
            };
        }

        /// <summary>
        /// Repairs the stored state while reading it, so callers never get an invalid preset. A
        /// null or empty list is replaced by one new preset, and an out-of-range index falls back
        /// to 0. For example, ActivePresetIndex 5 with 3 presets becomes 0. These repairs change
        /// the stored object and are written out on the next save.
        /// </summary>
        public MapPresetData GetActivePreset()
        {
            if (Presets == null || Presets.Count == 0)
            {
                Presets = new List<MapPresetData> { new MapPresetData("Preset 1") };
                ActivePresetIndex = 0;
            }
            if (ActivePresetIndex < 0 || ActivePresetIndex >= Presets.Count)
            {
                ActivePresetIndex = 0;
            }
            return Presets[ActivePresetIndex];
        }
    }

    public class Main : MelonMod
    {
        /// <summary>
        /// Internal because MapPresetData's constructor also uses it to size new presets.
        /// </summary>
        internal const int MaxPoints = 10;
        /// <summary>
        /// Caps both the number of preset buttons built and the "+ Add New Preset" action.
        /// </summary>
        private const int MaxPresets = 8;

        /// <summary>
        /// Replaced as a whole by LoadMapStorage, so callbacks read this field on every click
        /// instead of keeping their own reference.
        /// </summary>
        private static MapStorage _currentMapStorage = new MapStorage("DefaultMap", "Default Map");
        /// <summary>
        /// Also decides the save file name through GetSaveFilePath.
        /// </summary>
        private static string _currentLevelKey = "DefaultMap";
        private static string _currentLevelTitle = "Default Map";
        /// <summary>
        /// Filled in by OnInitializeMelon before the first load or save.
        /// </summary>
        private static string _saveDirectory = "";

        /// <summary>
        /// References to menu elements are kept so RefreshMenuUI can rename and recolor them in
        /// place without rebuilding pages.
        /// </summary>
        private static Page _rootPage;
        private static FunctionElement _mapInfoElem;

        private static Page _quickTpPage;
        private static Page _configPage;
        private static Page _presetsPage;

        private static FunctionElement _activePresetStatusElem;
        /// <summary>
        /// Entry i stands for Presets[i]; entries past the preset count are shown as empty slots.
        /// </summary>
        private static readonly List<FunctionElement> _presetSelectButtons = new List<FunctionElement>();

        /// <summary>
        /// This list and the next two are indexed by slot, from 0 to MaxPoints - 1, in the order
        /// BuildConfigSubPage and BuildQuickTpSubPage add to them.
        /// </summary>
        private static readonly List<FunctionElement> _quickTpButtons = new List<FunctionElement>();
        private static readonly List<FunctionElement> _statusElements = new List<FunctionElement>();
        private static readonly List<FunctionElement> _pointSlotHeaders = new List<FunctionElement>();

        public override void OnInitializeMelon()
        {
            MelonLogger.Msg("TeleportToMap v1.0.0: Initializing...");

            // The folder must exist before LoadMapStorage runs, because a missing file makes it
            // save at once.
            _saveDirectory = Path.Combine(MelonEnvironment.UserDataDirectory, "CustomSpawnPoints");
            if (!Directory.Exists(_saveDirectory))
            {
                Directory.CreateDirectory(_saveDirectory);
            }

            Hooking.OnLevelLoaded += OnLevelLoaded;

            // Fallback default load (before level scene fully loads)
            try
            {
                // Uses the scene name as a temporary key until OnLevelLoaded supplies a barcode;
                // any exception is swallowed so the menu is still built.
                Scene activeScene = SceneManager.GetActiveScene();
                if (!string.IsNullOrEmpty(activeScene.name))
                {
                    _currentLevelKey = activeScene.name;
                    _currentLevelTitle = activeScene.name;
                    LoadMapStorage(_currentLevelKey, _currentLevelTitle);
                }
            }
            catch { }

            // Runs after the load so the first labels show the loaded storage.
            BuildMenu();
        }

        /// <summary>
        /// Prefers the level barcode as the key, with the title falling back to the barcode.
        /// Without a barcode it uses the active scene name, or "DefaultMap" when that is empty too.
        /// </summary>
        private void OnLevelLoaded(LevelInfo info)
        {
            if (!string.IsNullOrEmpty(info.barcode))
            {
                _currentLevelKey = info.barcode;
                _currentLevelTitle = !string.IsNullOrEmpty(info.title) ? info.title : info.barcode;
            }
            else
            {
                Scene activeScene = SceneManager.GetActiveScene();
                _currentLevelKey = !string.IsNullOrEmpty(activeScene.name) ? activeScene.name : "DefaultMap";
                _currentLevelTitle = _currentLevelKey;
            }

            MelonLogger.Msg($"[SpawnPoinSetMap] Map Loaded: {_currentLevelTitle} ({_currentLevelKey})");
            // Loading must happen before RefreshMenuUI, or the menu would show the previous
            // level's presets.
            LoadMapStorage(_currentLevelKey, _currentLevelTitle);
            RefreshMenuUI();
        }

        /// <summary>
        /// Splits the key on characters that are invalid in file names, joins the pieces with "_",
        /// then turns spaces into "_". For example, on a system where ':' is invalid, "My Level: A"
        /// becomes "My_Level__A.json".
        /// </summary>
        private static string GetSaveFilePath(string levelKey)
        {
            string safeName = string.Join("_", levelKey.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_");
            return Path.Combine(_saveDirectory, safeName + ".json");
        }

        /// <summary>
        /// Always writes to the file for _currentLevelKey, not for the storage's MapBarcode. Errors
        /// are logged and not thrown, so callers carry on as usual.
        /// </summary>
        private static void SaveMapStorage()
        {
            try
            {
                string filePath = GetSaveFilePath(_currentLevelKey);
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(_currentMapStorage, options);
                File.WriteAllText(filePath, json);
                MelonLogger.Msg($"[SpawnPoinSetMap] Saved map presets to: {filePath}");
            }
            catch (Exception ex)
            {
                MelonLogger.Error($"[SpawnPoinSetMap] Error saving map storage: {ex.Message}");
            }
        }

        /// <summary>
        /// A file is accepted only if it deserializes to storage with at least one preset. Its
        /// barcode and title are then overwritten with the current level's values.
        /// </summary>
        private static void LoadMapStorage(string levelKey, string levelTitle)
        {
            string filePath = GetSaveFilePath(levelKey);
            if (File.Exists(filePath))
            {
                try
                {
                    string json = File.ReadAllText(filePath);
                    var loaded = JsonSerializer.Deserialize<MapStorage>(json);
                    if (loaded != null && loaded.Presets != null && loaded.Presets.Count > 0)
                    {
                        _currentMapStorage = loaded;
                        _currentMapStorage.MapBarcode = levelKey;
                        _currentMapStorage.MapTitle = levelTitle;
                        MelonLogger.Msg($"[SpawnPoinSetMap] Loaded {_currentMapStorage.Presets.Count} presets for map '{levelTitle}'");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MelonLogger.Error($"[SpawnPoinSetMap] Error reading file {filePath}: {ex.Message}");
                }
            }

            // A missing, unreadable or empty file falls through to here: fresh three-preset
            // storage is created and saved at once, replacing whatever file was on disk.
            _currentMapStorage = new MapStorage(levelKey, levelTitle);
            SaveMapStorage();
        }

        /// <summary>
        /// Builds the root page, then the presets, quick-teleport and config sub-pages in that
        /// order, then fills every label with RefreshMenuUI.
        /// </summary>
        private static void BuildMenu()
        {
            _rootPage = Page.Root.CreatePage("Teleport To Map (10)", Color.cyan);

            _mapInfoElem = _rootPage.CreateFunction(
                $"Map: {_currentLevelTitle}",
                Color.white,
                () =>
                {
                    // Looks up the active preset when clicked, so the popup matches the current
                    // state.
                    MapPresetData active = _currentMapStorage.GetActivePreset();
                    Notify("Map Info", $"Map: {_currentLevelTitle}\nActive Preset: {active.Name}", NotificationType.Information);
                }
            );

            BuildPresetsSubPage();
            BuildQuickTpSubPage();
            BuildConfigSubPage();

            _rootPage.CreateFunction(
                "Save All to Disk",
                Color.white,
                () =>
                {
                    SaveMapStorage();
                    Notify("Saved", "All map presets saved to disk!", NotificationType.Information);
                }
            );

            _rootPage.CreateFunction(
                "Reload Map Data",
                Color.white,
                () =>
                {
                    // Every edit is already saved when it is made, so reloading re-reads the same
                    // data from disk and rebinds the menu to it.
                    LoadMapStorage(_currentLevelKey, _currentLevelTitle);
                    RefreshMenuUI();
                    Notify("Reloaded", $"Data reloaded for: {_currentLevelTitle}", NotificationType.Information);
                }
            );

            RefreshMenuUI();
        }

        private static void BuildPresetsSubPage()
        {
            _presetsPage = _rootPage.CreatePage("Map Presets", Color.magenta);

            // The empty action makes this element act as a label that RefreshMenuUI updates.
            _activePresetStatusElem = _presetsPage.CreateFunction("Active: Preset 1", Color.cyan, () => { });

            _presetSelectButtons.Clear();
            // Always creates MaxPresets buttons, whatever the current preset count. SelectPreset
            // ignores clicks past the count, and RefreshMenuUI shows those buttons as grey empty
            // slots.
            for (int i = 0; i < MaxPresets; i++)
            {
                // Copies the loop variable so each closure keeps its own index; a for-loop
                // variable is shared across iterations.
                int presetIndex = i;
                FunctionElement elem = _presetsPage.CreateFunction(
                    $"Preset {presetIndex + 1}",
                    Color.white,
                    () => SelectPreset(presetIndex)
                );
                _presetSelectButtons.Add(elem);
            }

            _presetsPage.CreateFunction(
                "+ Add New Preset",
                Color.green,
                () =>
                {
                    if (_currentMapStorage.Presets.Count >= MaxPresets)
                    {
                        Notify("Limit Reached", $"Maximum {MaxPresets} presets per map!", NotificationType.Warning);
                        return;
                    }

                    // The default name comes from the count: with 3 presets, the new one is
                    // "Preset 4" at index 3 and becomes active.
                    int next = _currentMapStorage.Presets.Count + 1;
                    var newPreset = new MapPresetData($"Preset {next}");
                    _currentMapStorage.Presets.Add(newPreset);
                    _currentMapStorage.ActivePresetIndex = _currentMapStorage.Presets.Count - 1;
                    SaveMapStorage();
                    RefreshMenuUI();
                    Notify("New Preset", $"Created & activated '{newPreset.Name}'!", NotificationType.Information);
                }
            );

            // Renames whichever preset is active when the text is submitted; blank input is
            // ignored and the rest is trimmed.
            _presetsPage.CreateString(
                "Rename Active Preset",
                Color.yellow,
                "Preset 1",
                (newName) =>
                {
                    if (!string.IsNullOrWhiteSpace(newName))
                    {
                        MapPresetData active = _currentMapStorage.GetActivePreset();
                        active.Name = newName.Trim();
                        SaveMapStorage();
                        RefreshMenuUI();
                        Notify("Preset Renamed", $"Active preset is now '{active.Name}'", NotificationType.Information);
                    }
                }
            );
        }

        private static void BuildQuickTpSubPage()
        {
            _quickTpPage = _rootPage.CreatePage("Quick Teleport", Color.green);
            _quickTpButtons.Clear();
            // Button text starts as a placeholder and is replaced by RefreshMenuUI once BuildMenu
            // finishes.
            for (int i = 0; i < MaxPoints; i++)
            {
                int index = i;
                FunctionElement btn = _quickTpPage.CreateFunction(
                    $"[{index + 1}] Empty",
                    Color.gray,
                    () => TeleportToSlot(index)
                );
                _quickTpButtons.Add(btn);
            }
        }

        private static void BuildConfigSubPage()
        {
            _configPage = _rootPage.CreatePage("Point Settings (1-10)", Color.yellow);

            _statusElements.Clear();
            _pointSlotHeaders.Clear();

            for (int i = 0; i < MaxPoints; i++)
            {
                int index = i;

                // Each slot gets its own sub-page. The page title stays fixed, so the current name
                // is shown through slotHeader instead.
                Page slotPage = _configPage.CreatePage($"Slot {index + 1}: Point {index + 1}", Color.yellow);

                FunctionElement slotHeader = slotPage.CreateFunction($"Slot {index + 1}", Color.cyan, () => { });
                _pointSlotHeaders.Add(slotHeader);

                FunctionElement statusElem = slotPage.CreateFunction("Status: Not Set", Color.white, () => { });
                _statusElements.Add(statusElem);

                slotPage.CreateFunction("Teleport Here", Color.cyan, () => TeleportToSlot(index));
                slotPage.CreateFunction("Save Current Position", Color.yellow, () => SavePositionToSlot(index));

                slotPage.CreateString(
                    "Rename Point",
                    Color.magenta,
                    $"Point {index + 1}",
                    (newName) =>
                    {
                        if (!string.IsNullOrWhiteSpace(newName))
                        {
                            MapPresetData active = _currentMapStorage.GetActivePreset();
                            // The check protects against presets loaded from files with fewer than
                            // MaxPoints slots.
                            if (index < active.Points.Count)
                            {
                                active.Points[index].Name = newName.Trim();
                                SaveMapStorage();
                                RefreshMenuUI();
                                Notify("Renamed", $"Point {index + 1} named '{active.Points[index].Name}'", NotificationType.Information);
                            }
                        }
                    }
                );

                Page presetNamePage = slotPage.CreatePage("Quick Name Presets", Color.gray);
                // Each button's closure captures its own chosenName, because a foreach variable is
                // new on each iteration.
                string[] quickNames = { "Base", "Roof", "Sniper", "Spawn", "Arena", "Secret", "Armory", "Entrance", "Center", "High Ground" };
                foreach (string chosenName in quickNames)
                {
                    presetNamePage.CreateFunction(
                        chosenName,
                        Color.white,
                        () =>
                        {
                            MapPresetData active = _currentMapStorage.GetActivePreset();
                            if (index < active.Points.Count)
                            {
                                active.Points[index].Name = chosenName;
                                SaveMapStorage();
                                RefreshMenuUI();
                                Notify("Name Set", $"Slot {index + 1} named '{chosenName}'", NotificationType.Information);
                            }
                        }
                    );
                }

                // Resets the flag and the name but leaves the coordinates in place; they are
                // ignored while IsSet is false and overwritten by the next save.
                slotPage.CreateFunction(
                    "Clear Point",
                    Color.red,
                    () =>
                    {
                        MapPresetData active = _currentMapStorage.GetActivePreset();
                        if (index < active.Points.Count)
                        {
                            var sp = active.Points[index];
                            sp.IsSet = false;
                            sp.Name = $"Point {index + 1}";
                            SaveMapStorage();
                            RefreshMenuUI();
                            Notify("Cleared", $"Slot {index + 1} has been reset.", NotificationType.Warning);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Clicks on grey buttons past the preset count are ignored. The new choice is saved so it
        /// stays after a reload.
        /// </summary>
        private static void SelectPreset(int index)
        {
            if (index < 0 || index >= _currentMapStorage.Presets.Count) return;

            _currentMapStorage.ActivePresetIndex = index;
            SaveMapStorage();
            RefreshMenuUI();

            MapPresetData active = _currentMapStorage.GetActivePreset();
            Notify("Preset Activated", $"Now using: '{active.Name}'\n(Map: {_currentLevelTitle})", NotificationType.Information);
            MelonLogger.Msg($"[SpawnPoinSetMap] Switched to preset index {index} ('{active.Name}')");
        }

        /// <summary>
        /// The null checks and Count bounds let this run safely before BuildMenu has created the
        /// elements, because the empty lists simply skip their loops.
        /// </summary>
        private static void RefreshMenuUI()
        {
            MapPresetData active = _currentMapStorage.GetActivePreset();

            if (_mapInfoElem != null)
            {
                _mapInfoElem.ElementName = $"Map: {_currentLevelTitle}";
            }

            if (_activePresetStatusElem != null)
            {
                _activePresetStatusElem.ElementName = $"Active: {active.Name}";
            }

            for (int i = 0; i < _presetSelectButtons.Count; i++)
            {
                if (i < _currentMapStorage.Presets.Count)
                {
                    MapPresetData p = _currentMapStorage.Presets[i];
                    bool isActive = (i == _currentMapStorage.ActivePresetIndex);
                    _presetSelectButtons[i].ElementName = isActive ? $"* [{p.Name}] (Active)" : $"  [{p.Name}]";
                    _presetSelectButtons[i].ElementColor = isActive ? Color.green : Color.white;
                }
                else
                {
                    _presetSelectButtons[i].ElementName = $"- [Slot {i + 1} Empty] -";
                    _presetSelectButtons[i].ElementColor = Color.gray;
                }
            }

            for (int i = 0; i < MaxPoints; i++)
            {
                // A slot missing from a short preset is shown as unset, with its default "Point n"
                // name.
                SpawnPointData sp = (active.Points != null && i < active.Points.Count) ? active.Points[i] : null;
                bool isSet = (sp != null && sp.IsSet);
                string ptName = (sp != null) ? sp.Name : $"Point {i + 1}";

                if (i < _quickTpButtons.Count && _quickTpButtons[i] != null)
                {
                    _quickTpButtons[i].ElementName = !isSet ? $"[{i + 1}] (Empty)" : $"[{i + 1}] {ptName}";
                    _quickTpButtons[i].ElementColor = isSet ? Color.green : Color.gray;
                }

                if (i < _pointSlotHeaders.Count && _pointSlotHeaders[i] != null)
                {
                    _pointSlotHeaders[i].ElementName = $"Slot {i + 1}: {ptName} {(isSet ? "[SET]" : "[EMPTY]")}";
                    _pointSlotHeaders[i].ElementColor = isSet ? Color.green : Color.yellow;
                }

                if (i < _statusElements.Count && _statusElements[i] != null)
                {
                    // sp is non-null whenever isSet is true; coordinates are shown to one decimal
                    // place.
                    _statusElements[i].ElementName = !isSet ? "Status: Not Set" : $"Pos: ({sp.X:F1}, {sp.Y:F1}, {sp.Z:F1})";
                    _statusElements[i].ElementColor = isSet ? Color.green : Color.white;
                }
            }
        }

        /// <summary>
        /// Position is chosen in this order: the feet transform, then the pelvis moved down 0.85 on
        /// y, then the rig root.
        /// </summary>
        private static void SavePositionToSlot(int index)
        {
            MapPresetData active = _currentMapStorage.GetActivePreset();
            if (index < 0 || index >= active.Points.Count) return;

            RigManager rigManager = Player.RigManager;
            if (rigManager == null)
            {
                Notify("Error", "Player RigManager not found!", NotificationType.Error);
                return;
            }

            Vector3 position;
            if (Player.PhysicsRig != null && Player.PhysicsRig.feet != null)
            {
                position = Player.PhysicsRig.feet.transform.position;
            }
            else if (Player.PhysicsRig != null && Player.PhysicsRig.m_pelvis != null)
            {
                position = Player.PhysicsRig.m_pelvis.position - new Vector3(0f, 0.85f, 0f);
            }
            else
            {
                position = rigManager.transform.position;
            }

            // Facing comes from the head's forward direction with y set to zero, so only
            // horizontal direction is stored. If the flattened vector is nearly zero (sqrMagnitude
            // at most 0.01, as when looking straight down), Vector3.forward is kept. Without a
            // head, the rig root's forward is used unflattened.
            Vector3 forward = Vector3.forward;
            if (Player.PhysicsRig != null && Player.PhysicsRig.m_head != null)
            {
                Vector3 headForward = Player.PhysicsRig.m_head.forward;
                headForward.y = 0f;
                if (headForward.sqrMagnitude > 0.01f)
                {
                    forward = headForward.normalized;
                }
            }
            else
            {
                forward = rigManager.transform.forward;
            }

            // Changes the slot object held in the preset's list, so the following save includes
            // it.
            SpawnPointData data = active.Points[index];
            data.IsSet = true;
            data.X = position.x;
            data.Y = position.y;
            data.Z = position.z;
            data.FwdX = forward.x;
            data.FwdY = forward.y;
            data.FwdZ = forward.z;

            SaveMapStorage();
            RefreshMenuUI();

            Notify("Point Saved!", $"[{index + 1}] {data.Name}\nPos: ({data.X:F1}, {data.Y:F1}, {data.Z:F1})", NotificationType.Information);
            MelonLogger.Msg($"[SpawnPoinSetMap] Slot {index + 1} ('{data.Name}') saved at ({data.X:F2}, {data.Y:F2}, {data.Z:F2}) in preset '{active.Name}'");
        }

        /// <summary>
        /// Refuses unset slots and a missing rig before moving the player.
        /// </summary>
        private static void TeleportToSlot(int index)
        {
            MapPresetData active = _currentMapStorage.GetActivePreset();
            if (index < 0 || index >= active.Points.Count) return;

            SpawnPointData data = active.Points[index];
            if (!data.IsSet)
            {
                Notify("Slot Empty", $"Point {index + 1} is not set yet!\nClick 'Save Current Position' first.", NotificationType.Warning);
                return;
            }

            RigManager rigManager = Player.RigManager;
            if (rigManager == null)
            {
                Notify("Error", "Player RigManager not found!", NotificationType.Error);
                return;
            }

            Vector3 targetPos = new Vector3(data.X, data.Y, data.Z);
            Vector3 targetFwd = new Vector3(data.FwdX, data.FwdY, data.FwdZ);

            // A stored facing near zero, such as all-zero values in a hand-edited file, is
            // replaced with Vector3.forward.
            if (targetFwd.sqrMagnitude < 0.01f)
            {
                targetFwd = Vector3.forward;
            }

            rigManager.Teleport(targetPos, targetFwd, true);

            Notify("Teleported!", $"Moved to: {data.Name}", NotificationType.Information);
            MelonLogger.Msg($"[SpawnPoinSetMap] Teleported to slot {index + 1} ('{data.Name}')");
        }

        /// <summary>
        /// Every popup uses the same 2.5 s duration and shows its title.
        /// </summary>
        private static void Notify(string title, string message, NotificationType type)
        {
            Notifier.Send(new Notification
            {
                Title = title,
                Message = message,
                PopupLength = 2.5f,
                Type = type,
                ShowTitleOnPopup = true
            });
        }
    }
}
