// A stand-in for Jotunn, the modding library: item configs, cloned custom items added to the game's item database
// with their recipes, the prefab lookup and its OnVanillaPrefabsAvailable event, translations handed to the game,
// and RenderManager as a plain stand-in that gives a blank sprite (there is no renderer here).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod = 2 }

    public enum VersionStrictness { Minor = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforce, VersionStrictness strictness) { }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public class ItemConfig
    {
        internal readonly List<(string item, int amount, int amountPerLevel)> Requirements = new();

        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }

        public void AddRequirement(string item, int amount, int amountPerLevel = 0) => Requirements.Add((item, amount, amountPerLevel));
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>Clones the base prefab under the new name; with no such prefab, ItemPrefab stays null.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            Config = itemConfig;
            var basePrefab = Managers.PrefabManager.Instance.GetPrefab(basePrefabName);
            if (!basePrefab) return;
            ItemPrefab = Object.Instantiate(basePrefab, basePrefab.transform.parent);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        internal ItemConfig Config { get; }
    }

    public class CustomLocalization
    {
        public void AddTranslation(string language, Dictionary<string, string> tokens)
        {
            // The game runs in English here, so only English words reach it.
            if (language != "English") return;
            foreach (var pair in tokens) Localization.instance.AddWord(pair.Key, pair.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public class ItemManager
    {
        public static ItemManager Instance { get; } = new();

        /// <summary>
        /// Puts the item and its recipe into the item database, the resources resolved to the game's items and the
        /// station to its crafting station; false when an item of that name is there already.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            var database = ObjectDB.instance;
            if (!customItem.ItemPrefab || database.GetItemPrefab(customItem.ItemPrefab.name)) return false;
            database.m_items.Add(customItem.ItemPrefab);
            var station = PrefabManager.Instance.GetPrefab(customItem.Config.CraftingStation ?? "");
            database.m_recipes.Add(new Recipe
            {
                name = "Recipe_" + customItem.ItemPrefab.name,
                m_item = customItem.ItemDrop,
                m_craftingStation = station ? station.GetComponent<CraftingStation>() : null,
                m_resources = customItem.Config.Requirements.Select(requirement => new Piece.Requirement
                {
                    m_resItem = database.GetItemPrefab(requirement.item)?.GetComponent<ItemDrop>(),
                    m_amount = requirement.amount,
                    m_amountPerLevel = requirement.amountPerLevel,
                }).ToArray(),
            });
            return true;
        }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        public static event Action OnVanillaPrefabsAvailable;

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>The game's prefab of that name, or a clone made under it; null if there is none.</summary>
        public GameObject GetPrefab(string name) => GameWorld.Prefabs.transform.Find(name)?.gameObject;
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new();
        public CustomLocalization GetLocalization() => new();
    }

    public class RenderManager
    {
        private const int IconSize = 64;

        public static RenderManager Instance { get; } = new();

        /// <summary>A blank sprite of the icon's size: nothing is drawn here.</summary>
        public Sprite Render(RenderRequest request) =>
            Sprite.Create(new Texture2D(IconSize, IconSize) { name = request.Target.name },
                new Rect(0f, 0f, IconSize, IconSize), new Vector2(0.5f, 0.5f));

        public class RenderRequest
        {
            public RenderRequest(GameObject target) => Target = target;

            public GameObject Target { get; }
            public Quaternion Rotation { get; set; }
            public float DistanceMultiplier { get; set; } = 1f;
        }
    }
}
