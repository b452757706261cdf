// A stand-in for the game's own classes that the mod and the other stand-ins call, under the game's names:
// items and their data, the item database and recipes, the inventory (8 by 4, one item a slot: stacks are not
// kept), the Player, VisEquipment (what a character wears, its 3D parts and the textures painted on its body),
// the English word list and the game's stable string hash.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public static class StringExtensionMethods
{
    /// <summary>The same number for the same text in every run (FNV-1a), unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    [Serializable]
    public class ItemData
    {
        public enum ItemType { Material, Chest, Legs }

        public SharedData m_shared = new();
        public Vector2i m_gridPos;
        public bool m_equipped;
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public ItemData.ItemType m_itemType;
        public Material m_armorMaterial;
        public Sprite[] m_icons = new Sprite[0];
    }
}

public class CraftingStation : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item && item.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(item => item && item.name.GetStableHashCode() == hash);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center = 2 }
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new();

    public static Localization instance { get; internal set; } = new();

    public void AddWord(string key, string value) => _words[key] = value;

    /// <summary>A "$" token becomes its word; anything else, or a token with no word, stays as it is.</summary>
    public string Localize(string text) =>
        text.StartsWith("$") && _words.TryGetValue(text.Substring(1), out var word) ? word : text;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width, m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;
    public bool CanAddItem(GameObject prefab) => prefab && GetEmptySlots() > 0;

    /// <summary>One of the item, in the first free slot along the rows.</summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab)) return false;
        var slot = Enumerable.Range(0, m_width * m_height).Select(i => new Vector2i(i % m_width, i / m_width))
            .First(pos => m_inventory.All(item => item.m_gridPos.x != pos.x || item.m_gridPos.y != pos.y));
        var added = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        added.m_gridPos = slot;
        added.m_equipped = false;
        added.m_dropPrefab = prefab;
        m_inventory.Add(added);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    internal string m_name = "";
    internal Inventory m_inventory = new(8, 4);
    private readonly HashSet<string> m_knownRecipes = new();

    public string GetPlayerName() => m_name;
    public Inventory GetInventory() => m_inventory;
    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);
    public void AddKnownRecipe(Recipe recipe) => m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[message to the player] {msg}");

    /// <summary>Wears a chest or leg item, taking off what was worn in that slot.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        var type = item.m_shared.m_itemType;
        if (type == ItemDrop.ItemData.ItemType.Material) return false;
        foreach (var worn in m_inventory.GetAllItems().Where(i => i.m_equipped && i.m_shared.m_itemType == type)) worn.m_equipped = false;
        item.m_equipped = true;
        ShowWorn(type, item.m_dropPrefab.name);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (!item.m_equipped) return;
        item.m_equipped = false;
        ShowWorn(item.m_shared.m_itemType, "");
    }

    private void ShowWorn(ItemDrop.ItemData.ItemType type, string prefabName)
    {
        var visual = GetComponent<VisEquipment>();
        if (type == ItemDrop.ItemData.ItemType.Chest) visual.SetChestItem(prefabName);
        else visual.SetLegItem(prefabName);
    }
}

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;

    private string m_chestItem = "";
    private string m_legItem = "";
    private int m_currentChestItemHash;
    private int m_currentLegItemHash;
    private List<GameObject> m_chestItemInstances = new();
    private List<GameObject> m_legItemInstances = new();
    // The body's own material, which the worn items' textures are painted over.
    private Material m_bodyMaterial;

    public void SetChestItem(string name) => m_chestItem = name;
    public void SetLegItem(string name) => m_legItem = name;

    private void Update() => UpdateEquipmentVisuals();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEquipmentVisuals()
    {
        SetChestEquipped(m_chestItem.Length == 0 ? 0 : m_chestItem.GetStableHashCode());
        SetLegEquipped(m_legItem.Length == 0 ? 0 : m_legItem.GetStableHashCode());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetChestEquipped(int hash)
    {
        if (m_currentChestItemHash == hash) return false;
        m_currentChestItemHash = hash;
        Attach(hash, m_chestItemInstances);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetLegEquipped(int hash)
    {
        if (m_currentLegItemHash == hash) return false;
        m_currentLegItemHash = hash;
        Attach(hash, m_legItemInstances);
        return true;
    }

    /// <summary>
    /// Replaces a slot's 3D parts with copies of the item's attach_skin children, skinned to the body's bones,
    /// and paints the worn items' armour textures over the body's own.
    /// </summary>
    private void Attach(int hash, List<GameObject> instances)
    {
        foreach (var old in instances) Destroy(old);
        instances.Clear();
        var item = hash == 0 ? null : ObjectDB.instance.GetItemPrefab(hash);
        var attach = item ? item.transform.Find("attach_skin") : null;
        if (attach)
            foreach (Transform part in attach)
            {
                var worn = Instantiate(part.gameObject, transform);
                // The copy keeps the part's own name, which is how the parts are told apart.
                worn.name = part.name;
                worn.SetActive(true);
                foreach (var skin in worn.GetComponentsInChildren<SkinnedMeshRenderer>(true)) skin.bones = m_bodyModel.bones;
                instances.Add(worn);
            }

        if (!m_bodyMaterial) m_bodyMaterial = m_bodyModel.sharedMaterial;
        var painted = new Material(m_bodyMaterial);
        foreach (var wornHash in new[] { m_currentChestItemHash, m_currentLegItemHash })
        {
            var worn = wornHash == 0 ? null : ObjectDB.instance.GetItemPrefab(wornHash);
            var armour = worn ? worn.GetComponent<ItemDrop>().m_itemData.m_shared.m_armorMaterial : null;
            if (!armour) continue;
            foreach (var property in painted.GetTexturePropertyNames())
                if (armour.HasProperty(property)) painted.SetTexture(property, armour.GetTexture(property));
        }
        m_bodyModel.sharedMaterial = painted;
    }
}
