using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Dresses
{
    /// <summary>
    /// Builds a gown on one of the game's dresses: the design is painted on
    /// the body (<c>_ChestTex</c>) and on the skirt, which also takes the
    /// glow, the smoothed fold map and the cut, and an icon is rendered.
    /// </summary>
    internal static class GownFactory
    {
        /// <summary>
        /// Property ids are looked up once and reused for every gown.
        /// </summary>
        private static readonly int ChestTex      = Shader.PropertyToID("_ChestTex");
        private static readonly int MainTex       = Shader.PropertyToID("_MainTex");
        private static readonly int BumpMap       = Shader.PropertyToID("_BumpMap");
        private static readonly int EmissionMap   = Shader.PropertyToID("_EmissionMap");
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// The woven band pressed into the vanilla fold map along the hem: the
        /// map's rows from its bottom, as a share of its height.
        /// </summary>
        private const float HemBand = 0.125f;
        // A fold map's flat cloth: a normal pointing straight out.
        private static readonly Color Flat = new(0.5f, 0.5f, 1f);

        /// <summary>
        /// Where a Wide skirt's cut starts, in metres up the body after the
        /// renderer's rotation and scale, the frame BootShell.Shape's heights
        /// are given in.
        /// </summary>
        private const float HipCut   = 0.9f;  // just below the hips
        private const float ShortCut = 1.05f; // between the hips and the belt
        // How much further out from the body's upright axis the cloth lies, per metre it hangs below the cut.
        private const float Flare = 0.6f;

        // The item hashes of the gowns this mod adds.
        private static readonly HashSet<int> Hashes = new();
        /// <summary>
        /// Keyed by the vanilla fold map, so every gown on the same dress
        /// shares one smoothed copy.
        /// </summary>
        private static readonly Dictionary<Texture, Texture> FoldMaps = new();

        /// <summary>Whether a hash is one of this mod's gowns.</summary>
        public static bool IsGown(int itemHash) => Hashes.Contains(itemHash);

        /// <summary>
        /// Adds one gown: cloned from its base dress, with the design painted
        /// on the body and the skirt, the glow scaled by the setting, the fold
        /// map smoothed unless kept, the skirt cut, and a rendered icon.
        /// </summary>
        public static void Add(GownDef def, float glow, bool keepVanillaFoldMap, bool diagnostics)
        {
            // The "$" prefix marks the name and description as translation keys, filled in by
            // AddTranslations.
            var itemConfig = new ItemConfig { Name = "$" + def.NameToken, Description = "$" + def.DescriptionToken, CraftingStation = def.CraftingStation };
            foreach (var (item, amount, perLevel) in def.Recipe)
                itemConfig.AddRequirement(item, amount, perLevel);

            var customItem = new CustomItem(def.Id, def.BasePrefab, itemConfig);
            if (!customItem.ItemPrefab)
                throw new InvalidOperationException($"Could not clone {def.BasePrefab}.");
            // The clone's own shared data; its materials are replaced, not edited, so the base
            // dress keeps its look.
            var shared = customItem.ItemDrop.m_itemData.m_shared;
            if (!shared.m_armorMaterial)
                throw new InvalidOperationException($"{def.BasePrefab} has no armour material to paint the body with.");

            var texture = GownTextures.Load($"{def.TextureId}.png");

            var body = new Material(shared.m_armorMaterial) { name = def.Id + "_body" };
            body.SetTexture(ChestTex, texture);
            shared.m_armorMaterial = body;

            // The skirt: the skinned meshes the game moves onto the character when worn.
            var attach = customItem.ItemPrefab.transform.Find("attach_skin");
            var skirts = attach ? attach.GetComponentsInChildren<SkinnedMeshRenderer>(true) : new SkinnedMeshRenderer[0];
            if (skirts.Length == 0)
                throw new InvalidOperationException($"{def.BasePrefab} has no skirt under attach_skin.");

            // Either factor at 0 turns the glow off.
            var emission = Color.white * (def.GlowStrength * glow);
            float cut = def.Short ? ShortCut : HipCut;
            foreach (var skirt in skirts)
            {
                var material = new Material(skirt.sharedMaterial) { name = def.Id + "_skirt" };
                material.SetTexture(MainTex, texture);
                material.SetTexture(EmissionMap, texture);
                material.SetColor(EmissionColor, emission);
                if (!keepVanillaFoldMap) material.SetTexture(BumpMap, Smoothed(material.GetTexture(BumpMap)));
                skirt.sharedMaterial = material;
                // A gown that isn't Wide keeps the base's skirt mesh.
                if (def.Wide) skirt.sharedMesh = Widened(def, skirt, cut);
            }

            var icon = RenderManager.Instance.Render(new RenderManager.RenderRequest(customItem.ItemPrefab));
            if (icon)
            {
                shared.m_icons = new[] { icon };
                if (diagnostics) SaveIcon(def, icon);
            }

            // IsGown matches against this stable hash of the id, for LegArmourUnderGown.
            Hashes.Add(def.Id.GetStableHashCode());
            // A refusal throws. AddItems catches it, logs it and goes on with the next definition.
            if (!ItemManager.Instance.AddItem(customItem))
                throw new InvalidOperationException($"Jotunn refused to add {def.Id}.");
            DressesPlugin.Log.LogInfo(
                $"Added {def.Id}: cloned from {def.BasePrefab}, design {texture.width}x{texture.height}, glow {emission}, " +
                $"fold map {(keepVanillaFoldMap ? "vanilla (KeepVanillaFoldMap)" : "smoothed")}, " +
                $"skirt {(def.Wide ? $"widened below {cut:0.00} m" : "as the base's")}, icon {(icon ? "rendered" : "vanilla")}");
        }

        /// <summary>
        /// The fold map with its hem band flattened, made once per vanilla map;
        /// the vanilla map itself when it cannot be read.
        /// </summary>
        private static Texture Smoothed(Texture vanilla)
        {
            if (!vanilla) return vanilla;
            if (FoldMaps.TryGetValue(vanilla, out var made)) return made;

            Texture result = vanilla;
            // Reading pixels from a texture that is not readable fails, so such a map stays as it is.
            if (vanilla is Texture2D map && map.isReadable)
            {
                var smoothed = UnityEngine.Object.Instantiate(map);
                smoothed.name = map.name + "_smoothed";
                var pixels = smoothed.GetPixels();
                // Rows count from the bottom of the map, where the hem lies.
                for (int y = 0; y < map.height * HemBand; y++)
                    for (int x = 0; x < map.width; x++)
                        pixels[y * map.width + x] = Flat;
                smoothed.SetPixels(pixels);
                smoothed.Apply();
                result = smoothed;
            }
            else
            {
                DressesPlugin.Log.LogWarning($"The fold map {vanilla.name} cannot be read, so gowns on it keep its woven hem band.");
            }
            FoldMaps[vanilla] = result;
            return result;
        }

        /// <summary>
        /// A copy of the skirt's mesh in which every vertex below the cut lies
        /// further out from the body's upright axis the lower it hangs, so the
        /// cloth gathers into folds; the base's mesh if it cannot be read.
        /// </summary>
        private static Mesh Widened(GownDef def, SkinnedMeshRenderer skirt, float cut)
        {
            var source = skirt.sharedMesh;
            if (!source || !source.isReadable)
            {
                DressesPlugin.Log.LogWarning($"The skirt of {def.BasePrefab} cannot be read, so {def.Id} keeps its cut.");
                return source;
            }

            var rotation = skirt.transform.localRotation;
            var scale    = skirt.transform.localScale;
            float invScale = 1f / Mathf.Max(1e-6f, Mathf.Abs(scale.x));
            var vertices = source.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Measured as BootShell measures: in the renderer's rotated, scaled frame.
                var world = rotation * Vector3.Scale(vertices[i], scale);
                if (world.y >= cut) continue;
                var outward = new Vector3(world.x, 0f, world.z) * (Flare * (cut - world.y));
                vertices[i] += Quaternion.Inverse(rotation) * outward * invScale;
            }

            var mesh = UnityEngine.Object.Instantiate(source);
            mesh.name = def.Id + "_skirt";
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Saves the icon as BepInEx/Dresses/{Id}.png, for looking at while testing.</summary>
        private static void SaveIcon(GownDef def, Sprite icon)
        {
            var path = Path.Combine(Paths.BepInExRootPath, "Dresses", def.Id + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, icon.texture.EncodeToPNG());
        }
    }
}
