// A stand-in for the game's world, for the start (stubs/Game) and the tests alike: its prefabs (the dresses and the
// tunic with their skinned skirts, the trousers, a leg armour with 3D parts, the recipe materials, the workbench and
// the Player with its body), BepInEx loading a plugin, Jotunn's OnVanillaPrefabsAvailable, the game's frames, and the
// commands the start plays. None of it is the game's own code or art: the meshes are plain tubes, the textures flat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;
using ItemType = ItemDrop.ItemData.ItemType;

public static class GameWorld
{
    /// <summary>How much unscaled time one frame of the game takes.</summary>
    public const float FrameSeconds = 0.05f;
    /// <summary>The share of the fold map's height, from its bottom row, that the woven hem band fills.</summary>
    public const float HemBand = 0.125f;
    public const string LegArmour = "ArmorBronzeLegs";

    public static GameObject Prefabs { get; private set; }
    public static BaseUnityPlugin Plugin { get; private set; }

    // Each character's inventory, kept by name from leaving to entering again, as the game saves it.
    private static readonly Dictionary<string, Inventory> Characters = new();

    /// <summary>
    /// Starts the game afresh in a folder: builds the world, loads the plugin from folder/BepInEx as BepInEx does,
    /// then tells Jotunn's listeners that the game's prefabs are available.
    /// </summary>
    public static BaseUnityPlugin Start(Type pluginType, string folder)
    {
        Quit();
        Characters.Clear();
        Localization.instance = new Localization();
        Build();
        Plugin = Chainloader.Load(pluginType, Path.Combine(folder, "BepInEx"));
        PrefabManager.VanillaPrefabsAvailable();
        return Plugin;
    }

    /// <summary>Ends the game: every object is destroyed, the plugin with them.</summary>
    public static void Quit()
    {
        foreach (var root in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) Object.Destroy(root);
        Player.m_localPlayer = null;
    }

    /// <summary>Runs the game's frames for that long, at least one: every active behaviour's Update, once a frame.</summary>
    public static void Wait(float seconds)
    {
        for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds / FrameSeconds)); frame++)
        {
            Time.unscaledTime += FrameSeconds;
            foreach (var behaviour in Object.Live.OfType<MonoBehaviour>().ToList())
                if (behaviour && behaviour.isActiveAndEnabled) Object.Send(behaviour, "Update");
        }
    }

    /// <summary>Plays one of the start's commands and runs a frame after it; false for quit.</summary>
    public static bool Play(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        var player = Player.m_localPlayer;
        switch (words[0])
        {
            case "": return true;
            case "quit": return false;
            case "enter": Enter(argument); break;
            case "wait": Wait(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)); return true;
            case "set":
                var key = argument.Split(' ')[0];
                var entry = Plugin.Config[key.Substring(0, key.IndexOf('.')), key.Substring(key.IndexOf('.') + 1)];
                entry.SetSerializedValue(argument.Substring(key.Length));
                Say($"{key} is {entry.GetSerializedValue()}");
                break;
            case "leave" or "craft" or "equip" or "unequip" or "drop" when !player:
                Say("No character is in the world: enter NAME first");
                break;
            case "leave":
                Characters[player.GetPlayerName()] = player.GetInventory();
                Object.Destroy(player.gameObject);
                Player.m_localPlayer = null;
                Say($"{player.GetPlayerName()} left the world");
                break;
            case "craft":
                var recipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r.m_item && r.m_item.name == argument);
                if (recipe == null) Say($"No recipe makes {argument}");
                else if (!player.GetInventory().AddItem(recipe.m_item.gameObject, 1)) Say($"No room for {argument}");
                else
                {
                    player.AddKnownRecipe(recipe);
                    Say($"Crafted {Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name)} ({argument})");
                }
                break;
            case "equip" or "unequip" or "drop":
                var item = player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab && i.m_dropPrefab.name == argument);
                if (item == null) Say($"{argument} is not in the inventory");
                else if (words[0] == "equip") Say(player.EquipItem(item) ? $"Wearing {argument}" : $"{argument} cannot be worn");
                else
                {
                    player.UnequipItem(item);
                    if (words[0] == "drop") player.GetInventory().RemoveItem(item);
                    Say(words[0] == "drop" ? $"Dropped {argument}" : $"Took off {argument}");
                }
                break;
            default:
                Say($"Unknown command: {line}");
                break;
        }
        Wait(0f);
        return true;
    }

    private static void Say(string text) => Console.WriteLine("> " + text);

    private static void Enter(string name)
    {
        if (Player.m_localPlayer) Play("leave");
        var player = Object.Instantiate(Prefabs.transform.Find("Player").gameObject).GetComponent<Player>();
        player.m_name = name;
        if (Characters.TryGetValue(name, out var inventory)) player.m_inventory = inventory;
        foreach (var worn in player.GetInventory().GetAllItems().Where(i => i.m_equipped)) player.EquipItem(worn);
        Player.m_localPlayer = player;
        Say($"{name} entered the world");
    }

    private static void Build()
    {
        Prefabs = new GameObject("Prefabs");
        // Inactive, so the prefabs are not in play; clones made from them are.
        Prefabs.SetActive(false);
        var database = new GameObject("_GameMain").AddComponent<ObjectDB>();
        var workbench = Prefab("piece_workbench").AddComponent<CraftingStation>();

        foreach (var material in new[] { "DeerHide", "Raspberry", "Blueberries", "Resin", "Thistle", "Dandelion", "Coal", "Guck" })
            database.m_items.Add(Item(material, ItemType.Material, null));

        var chest = new Shader("Custom/Player", "_ChestTex");
        var legs = new Shader("Custom/Player", "_LegsTex", "_LegsBumpMap", "_LegsMetal");
        var cloth = new Shader("Custom/Cloth", "_MainTex", "_BumpMap", "_EmissionMap", "_EmissionColor");
        var armour = new List<GameObject>();
        foreach (var (name, bottom) in new[] { ("ArmorDress1", 0.3f), ("ArmorDress3", 0.3f), ("ArmorTunic1", 0.75f) })
        {
            var dress = Item(name, ItemType.Chest, Painted(chest, name, "_ChestTex"));
            var material = Painted(cloth, name + "_cloth", "_MainTex", "_EmissionMap");
            material.SetTexture("_BumpMap", FoldMap(name + "_folds"));
            material.SetColor("_EmissionColor", Color.white * 0.5f);
            var skirt = Part(dress, "skirt", Tube(name + "_skirt", bottom, 1.15f, 0.34f, 0.2f), material);
            skirt.gameObject.AddComponent<MagicaCloth2.MagicaCloth>();
            armour.Add(dress);
        }
        armour.Add(Item("ArmorLeatherLegs", ItemType.Legs, Painted(legs, "ArmorLeatherLegs", "_LegsTex", "_LegsBumpMap", "_LegsMetal")));
        var bronze = Item(LegArmour, ItemType.Legs, Painted(legs, LegArmour, "_LegsTex", "_LegsBumpMap", "_LegsMetal"));
        Part(bronze, "hip_plates", Tube("hip_plates", 0.85f, 1.05f, 0.22f, 0.2f), Painted(cloth, "bronze", "_MainTex"));
        Part(bronze, "knee_guards", Tube("knee_guards", 0.45f, 0.6f, 0.1f, 0.1f), Painted(cloth, "bronze", "_MainTex"));
        armour.Add(bronze);
        foreach (var item in armour)
        {
            database.m_items.Add(item);
            database.m_recipes.Add(new Recipe
            {
                name = "Recipe_" + item.name,
                m_item = item.GetComponent<ItemDrop>(),
                m_craftingStation = workbench,
                m_resources = new[] { new Piece.Requirement { m_resItem = database.GetItemPrefab("DeerHide").GetComponent<ItemDrop>(), m_amount = 4 } },
            });
        }

        var player = Prefab("Player");
        player.AddComponent<Player>();
        var hips = new GameObject("Hips").transform;
        hips.SetParent(player.transform, false);
        var body = new GameObject("body").AddComponent<SkinnedMeshRenderer>();
        body.transform.SetParent(player.transform, false);
        body.sharedMesh = Tube("body", 0f, 1.8f, 0.15f, 0.15f);
        body.sharedMaterial = Painted(new Shader("Custom/Player", "_ChestTex", "_LegsTex"), "body", "_ChestTex", "_LegsTex");
        body.bones = new[] { hips };
        body.localBounds = body.sharedMesh.bounds;
        player.AddComponent<VisEquipment>().m_bodyModel = body;
    }

    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(Prefabs.transform, false);
        return prefab;
    }

    private static GameObject Item(string name, ItemType type, Material armour)
    {
        var item = Prefab(name);
        var data = item.AddComponent<ItemDrop>().m_itemData;
        data.m_shared.m_name = name;
        data.m_shared.m_itemType = type;
        data.m_shared.m_armorMaterial = armour;
        return item;
    }

    /// <summary>A skinned part under the item's inactive attach_skin, which the game copies onto the wearer.</summary>
    private static SkinnedMeshRenderer Part(GameObject item, string name, Mesh mesh, Material material)
    {
        var attach = item.transform.Find("attach_skin");
        if (!attach)
        {
            attach = new GameObject("attach_skin").transform;
            attach.SetParent(item.transform, false);
            attach.gameObject.SetActive(false);
        }
        var part = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
        part.transform.SetParent(attach, false);
        part.sharedMesh = mesh;
        part.sharedMaterial = material;
        part.localBounds = mesh.bounds;
        return part;
    }

    private static Material Painted(Shader shader, string name, params string[] textures)
    {
        var material = new Material(shader) { name = name };
        foreach (var property in textures) material.SetTexture(property, Flat(name + property, new Color(0.6f, 0.5f, 0.4f)));
        return material;
    }

    private static Texture2D Flat(string name, Color color)
    {
        var texture = new Texture2D(32, 32) { name = name };
        texture.SetPixels(Enumerable.Repeat(color, 32 * 32).ToArray());
        return texture;
    }

    /// <summary>Flat cloth with a woven band, a checker of raised and sunken threads, along its bottom rows (the hem).</summary>
    private static Texture2D FoldMap(string name)
    {
        var map = Flat(name, new Color(0.5f, 0.5f, 1f));
        var pixels = map.GetPixels();
        for (int y = 0; y < map.height * HemBand; y++)
        for (int x = 0; x < map.width; x++)
            pixels[y * map.width + x] = (x + y) % 2 == 0 ? new Color(0.3f, 0.5f, 0.9f) : new Color(0.7f, 0.5f, 0.9f);
        map.SetPixels(pixels);
        return map;
    }

    /// <summary>
    /// An upright tube round the body's axis, from bottom to top in metres, its radius running from one to the
    /// other: rings 5 cm apart of 12 vertices each, normals pointing out, the uv's v rising with height, one bone.
    /// </summary>
    private static Mesh Tube(string name, float bottom, float top, float radiusBottom, float radiusTop)
    {
        const int Segments = 12;
        int rings = (int)Math.Round((top - bottom) / 0.05f);
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
        for (int ring = 0; ring <= rings; ring++)
        for (int segment = 0; segment < Segments; segment++)
        {
            float along = ring / (float)rings, angle = segment * 2f * (float)Math.PI / Segments;
            float radius = radiusBottom + (radiusTop - radiusBottom) * along;
            vertices.Add(new Vector3((float)Math.Cos(angle) * radius, bottom + (top - bottom) * along, (float)Math.Sin(angle) * radius));
            normals.Add(new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle)));
            uvs.Add(new Vector2(segment / (float)Segments, along));
            if (ring == rings) continue;
            int here = ring * Segments + segment, next = ring * Segments + (segment + 1) % Segments;
            triangles.AddRange(new[] { here, here + Segments, next, next, here + Segments, next + Segments });
        }
        var mesh = new Mesh { name = name };
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
        mesh.boneWeights = vertices.Select(_ => new BoneWeight { boneIndex0 = 0, weight0 = 1f }).ToArray();
        mesh.bindposes = new[] { Matrix4x4.identity };
        mesh.RecalculateBounds();
        return mesh;
    }
}
