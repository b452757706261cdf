using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Dresses;

/// <summary>
/// Optional checks for running the mod against a live game, switched on with LogState and GiveItems and off otherwise.
///
/// LogState writes to the log, once when a character enters the world, and again whenever something changed: whether each of the mod's
/// items is registered and has a recipe, which of them are in the inventory and where, what is worn in the chest and leg slots, and how
/// many cloth components on the worn chest item are running.
///
/// GiveItems puts one of each of the mod's items into the inventory.
/// </summary>
internal sealed class GownDiagnostics : MonoBehaviour
{
    public bool LogState { get; set; }
    public bool GiveItems { get; set; }

    /// <summary>
    /// The wait after a new character appears before anything is checked, so spawning and equipping
    /// can finish first.
    /// </summary>
    private const float SettleSeconds = 3.0f;
    private const float CheckSeconds = 0.5f;
    private const float WornReportDelay = 2.0f;

    /// <summary>
    /// Each of these is null if the game has no private field by that name. Worn reporting needs
    /// both chest fields, and the leg fields are optional.
    /// </summary>
    private static readonly FieldInfo ChestInstancesField = PrivateField("m_chestItemInstances");
    private static readonly FieldInfo ChestHashField = PrivateField("m_currentChestItemHash");
    private static readonly FieldInfo LegInstancesField = PrivateField("m_legItemInstances");
    private static readonly FieldInfo LegHashField = PrivateField("m_currentLegItemHash");

    private static FieldInfo PrivateField(string name)
    {
        return typeof(VisEquipment).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }

    private Player _player;
    private float _readyAt;
    private float _nextCheck;
    private bool _introDone;
    private string _inventoryState = "";
    /// <summary>
    /// int.MinValue means not read yet. The first read always counts as a change and starts the
    /// WornReportDelay wait, even for an empty slot (hash 0).
    /// </summary>
    private int _wornHash = int.MinValue;
    private int _legHash = int.MinValue;
    /// <summary>
    /// float.MaxValue means no worn report is pending.
    /// </summary>
    private float _wornReportAt = float.MaxValue;

    private void Update()
    {
        if (!LogState && !GiveItems)
        {
            return;
        }

        // Unscaled time keeps checks running when the game's time scale is changed or paused.
        float now = Time.unscaledTime;
        if (now < _nextCheck)
        {
            return;
        }

        // Scheduled before the player check, so a missing player is also polled only every half
        // second.
        _nextCheck = now + CheckSeconds;

        Player player = Player.m_localPlayer;
        if (!player)
        {
            // Forgetting the player means the next character to appear gets the full settle time
            // and introduction again.
            _player = null;
            return;
        }

        if (player != _player)
        {
            _player = player;
            _readyAt = now + SettleSeconds;
            _introDone = false;
            _inventoryState = "";
            _wornHash = int.MinValue;
            _legHash = int.MinValue;
            _wornReportAt = float.MaxValue; // Report whatever is already worn, once things have settled
        }

        if (now < _readyAt || !ObjectDB.instance)
        {
            return;
        }

        try
        {
            if (!_introDone)
            {
                // Set before the work so the introduction runs only once per character.
                _introDone = true;
                if (LogState)
                {
                    ReportRegistration(player);
                }

                if (GiveItems)
                {
                    Give(player);
                }
            }

            if (LogState)
            {
                ReportInventory(player);
                ReportWorn(player, now);
            }
        }
        catch (Exception failure)
        {
            // Checks that fail once will fail every few frames; stop rather than flood the log.
            DressesPlugin.Log.LogWarning($"Diagnostics stopped after an error: {failure}");
            // With both off, Update returns at its first line until something switches them on
            // again.
            LogState = false;
            GiveItems = false;
        }
    }

    /// <summary>
    /// Whether a component on a worn item is cloth simulation, judged by its type name so that MagicaCloth's types never need to be
    /// referenced from here.
    /// </summary>
    public static bool IsCloth(MonoBehaviour component)
    {
        // Only a type named exactly MagicaCloth counts. Destroyed components fail the Unity null
        // check first.
        return component && component.GetType().Name == "MagicaCloth";
    }

    private static void ReportRegistration(Player player)
    {
        foreach (Catalogue.Entry def in Catalogue.All)
        {
            GameObject item = ObjectDB.instance.GetItemPrefab(def.Id);
            Recipe recipe = ObjectDB.instance.m_recipes.FirstOrDefault(
                r => r && r.m_item && r.m_item.name == def.Id);

            string recipeText = "no recipe";
            if (recipe != null)
            {
                string cost = string.Join(", ", recipe.m_resources.Select(
                    r => $"{r.m_amount} {(r.m_resItem ? r.m_resItem.name : "?")}"));
                string station = recipe.m_craftingStation ? recipe.m_craftingStation.name : "no station (crafted by hand)";
                recipeText = $"recipe at {station} for {cost}";
            }

            // Recipe knowledge is keyed by the item's shared display name, not by the prefab id.
            bool known = item && player.IsRecipeKnown(item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            Say($"{def.Id}: " +
                $"{(item ? "in the item database" : "NOT in the item database")}, " +
                $"{recipeText}, " +
                $"{(known ? "known" : "not known")} to this character. " +
                $"Free inventory slots: {player.GetInventory().GetEmptySlots()}");
        }
    }

    /// <summary>
    /// Puts one of every mod item into the inventory, remembering per character which ones have been given so that each is given only
    /// once. Items that do not fit are left for a later visit, and the player is told so.
    /// </summary>
    private static void Give(Player player)
    {
        // Items not recorded here are tried again at the next introduction. This covers items with
        // no prefab and items that found no room.
        string marker = GivenFile(player);
        var given = new HashSet<string>(
            File.Exists(marker) ? File.ReadAllLines(marker) : new string[0],
            StringComparer.OrdinalIgnoreCase);
        int before = given.Count;

        Inventory inventory = player.GetInventory();
        var added = new List<string>();
        var waiting = new List<string>();

        foreach (Catalogue.Entry def in Catalogue.All)
        {
            if (Owned(inventory, def.Id).Any())
            {
                // Already in the inventory, however it got there
                given.Add(def.Id);
                continue;
            }

            if (given.Contains(def.Id))
            {
                // Given before; the player has since let it go
                continue;
            }

            GameObject item = ObjectDB.instance.GetItemPrefab(def.Id);
            if (!item)
            {
                continue;
            }

            if (!inventory.CanAddItem(item))
            {
                Say($"GiveItemsOnSpawn: no room in the inventory for {def.Id}");
                waiting.Add(def.Name);
                continue;
            }

            inventory.AddItem(item, 1);
            given.Add(def.Id);
            Say($"GiveItemsOnSpawn: added {def.Id} to the inventory");
            added.Add(def.Name);
        }

        // The set only grows, so a changed count means new ids to save.
        if (given.Count != before)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(marker));
            // Sorted so the file stays the same from run to run for the same set.
            File.WriteAllLines(marker, given.OrderBy(id => id, StringComparer.OrdinalIgnoreCase));
        }

        var messages = new List<string>();
        if (added.Count > 0)
        {
            messages.Add("Test items added to your inventory: " + string.Join(", ", added));
        }

        if (waiting.Count > 0)
        {
            messages.Add($"No room yet for {waiting.Count} more: drop gowns you have seen, then enter the world again");
        }

        if (messages.Count > 0)
        {
            player.Message(MessageHud.MessageType.Center, string.Join("\n", messages));
        }

        if (waiting.Count > 0)
        {
            Say($"GiveItemsOnSpawn: {waiting.Count} gown(s) still to give when there is room. " +
                $"Given so far: {given.Count} of {Catalogue.All.Length}, remembered in {marker}");
        }
    }

    /// <summary>
    /// One file per character, in a folder of the mod's own under the BepInEx folder, listing the ids already handed out.
    /// </summary>
    private static string GivenFile(Player player)
    {
        // The name is made of whatever the character was called, so make it safe for a file name first
        var name = new string(player.GetPlayerName().Select(
            c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        // Characters that are not letters or digits become '_'. For example, "a b" and "a-b" both
        // map to given_a_b.txt and share one record.
        return Path.Combine(Paths.BepInExRootPath, "Dresses", "given_" + name + ".txt");
    }

    private void ReportInventory(Player player)
    {
        Inventory inventory = player.GetInventory();
        var seen = new List<string>();

        foreach (Catalogue.Entry def in Catalogue.All)
        {
            foreach (ItemDrop.ItemData item in Owned(inventory, def.Id))
            {
                seen.Add($"{def.Id} in slot ({item.m_gridPos.x}, {item.m_gridPos.y}){(item.m_equipped ? ", equipped" : "")}");
            }
        }

        // Only say something when it changes, otherwise this repeats every half second
        string state = seen.Count == 0 ? "none of this mod's items" : string.Join("; ", seen);
        // The first call always logs, because the starting "" never equals a built state.
        if (state == _inventoryState)
        {
            return;
        }

        _inventoryState = state;
        Say("Inventory: " + state);
    }

    private void ReportWorn(Player player, float now)
    {
        VisEquipment visual = player.GetComponent<VisEquipment>();
        if (!visual || ChestHashField == null || ChestInstancesField == null)
        {
            return;
        }

        // The field must hold an int; the unboxing cast throws otherwise, which stops the
        // diagnostics.
        int hash = (int)ChestHashField.GetValue(visual);
        // Without the leg hash field, the leg slot always reads as empty.
        int legHash = LegHashField != null ? (int)LegHashField.GetValue(visual) : 0;

        // Whenever what is worn changes, wait a while for it to settle before reporting it.
        if (hash != _wornHash || legHash != _legHash)
        {
            _wornHash = hash;
            _legHash = legHash;
            _wornReportAt = now + WornReportDelay;
            return;
        }

        if (now < _wornReportAt)
        {
            return;
        }

        // Reported once per settled state, until the next change.
        _wornReportAt = float.MaxValue;
        Say(DescribeLegs(visual, legHash));

        if (hash == 0)
        {
            Say("Chest slot: empty");
            return;
        }

        GameObject item = ObjectDB.instance.GetItemPrefab(hash);
        string name = item ? item.name : "unknown item " + hash;

        var meshes = new List<string>();
        // A field of any other type, or null, gives an empty list.
        var instances = ChestInstancesField.GetValue(visual) as List<GameObject> ?? new List<GameObject>();
        int clothTotal = 0;
        int clothRunning = 0;
        foreach (GameObject instance in instances)
        {
            if (!instance)
            {
                continue;
            }

            foreach (SkinnedMeshRenderer skinned in instance.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                Material material = skinned.sharedMaterial;
                string mesh = skinned.sharedMesh ? $"{skinned.sharedMesh.name} ({skinned.sharedMesh.vertexCount} vertices)" : "no mesh";
                string look = "no material";
                if (material)
                {
                    look = $"material {material.name}, " +
                           $"texture {TextureName(material, "_MainTex")}, " +
                           $"fold map {TextureName(material, "_BumpMap")}, " +
                           $"glow map {TextureName(material, "_EmissionMap")}" +
                           (material.HasProperty("_EmissionColor") ? $", glow colour {material.GetColor("_EmissionColor")}" : "");
                }
                meshes.Add($"mesh {mesh}, {(skinned.isVisible ? "drawn" : "NOT drawn")}, {look}");
            }

            foreach (MonoBehaviour cloth in instance.GetComponentsInChildren<MonoBehaviour>().Where(IsCloth))
            {
                clothTotal++;
                // Running means active, enabled and reporting IsValid as true.
                if (cloth.isActiveAndEnabled && ClothIsValid(cloth))
                {
                    clothRunning++;
                }
            }
        }

        Material body = visual.m_bodyModel ? visual.m_bodyModel.sharedMaterial : null;
        string painted = body ? TextureName(body, "_ChestTex") : "no body material";

        Say($"Chest slot: {name}. " +
            (meshes.Count == 0 ? "No skinned mesh attached" : string.Join("; ", meshes)) + ". " +
            $"Painted on the body: {painted}. " +
            $"Cloth: {clothTotal} component(s), {clothRunning} running");
    }

    /// <summary>
    /// What the leg armour slot is doing: which item is worn there, how many 3D parts it has and how many of them are hidden.
    /// </summary>
    private static string DescribeLegs(VisEquipment visual, int legHash)
    {
        if (legHash == 0)
        {
            return "Leg slot: empty";
        }

        GameObject item = ObjectDB.instance.GetItemPrefab(legHash);
        string name = item ? item.name : "unknown item " + legHash;

        int parts = 0;
        int hidden = 0;
        var instances = LegInstancesField?.GetValue(visual) as List<GameObject>;
        if (instances != null)
        {
            foreach (GameObject instance in instances)
            {
                if (!instance)
                {
                    continue;
                }

                // Inactive children are included so they are counted as parts. Only disabled
                // renderers count as hidden.
                foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>(true))
                {
                    parts++;
                    if (!renderer.enabled)
                    {
                        hidden++;
                    }
                }
            }
        }

        if (parts == 0)
        {
            return $"Leg slot: {name}. It has no 3D parts, only trousers painted on the legs";
        }

        // For example, 4 parts with 4 hidden reads "under the gown", and 4 with 2 hidden reads
        // "some still showing".
        return $"Leg slot: {name}. {parts} 3D part(s), {hidden} hidden" +
               (hidden == parts ? " under the gown" : hidden == 0 ? "" : " (some still showing)");
    }

    private static string TextureName(Material material, string property)
    {
        // Checked first so GetTexture is never asked for a slot the shader lacks.
        if (!material.HasProperty(property))
        {
            return "(no such slot)";
        }

        Texture texture = material.GetTexture(property);
        return texture ? $"{texture.name} {texture.width}x{texture.height}" : "none";
    }

    /// <summary>
    /// Whether a cloth component reports itself valid. This is read through reflection so that this file does not depend on MagicaCloth.
    /// </summary>
    private static bool ClothIsValid(MonoBehaviour cloth)
    {
        try
        {
            // Only a public instance IsValid with no parameters is found. Overloads with
            // parameters are ignored.
            MethodInfo method = cloth.GetType().GetMethod("IsValid", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            // Only a boxed boolean true counts; any other return value reads as not valid.
            return method != null && method.Invoke(cloth, null) is true;
        }
        catch
        {
            return false;
        }
    }

    private static IEnumerable<ItemDrop.ItemData> Owned(Inventory inventory, string id)
    {
        // Exact, case-sensitive match on the drop prefab name. Items without a drop prefab are
        // skipped.
        return inventory.GetAllItems().Where(item => item.m_dropPrefab && item.m_dropPrefab.name == id);
    }

    private static void Say(string message)
    {
        DressesPlugin.Log.LogInfo($"[test] {message}");
    }
}
