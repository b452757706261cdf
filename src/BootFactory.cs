using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Dresses
{
    /// <summary>
    /// Builds a boot on the traveller's trousers: the cloth is painted on the
    /// legs (<c>_LegsTex</c>, with its maps cleared), a shell round the foot is
    /// added, and an icon is rendered from that shell when it can be.
    /// </summary>
    internal static class BootFactory
    {
        // The trousers paint the cloth on both legs at once, from _LegsTex.
        private const string BasePrefab = "ArmorLeatherLegs";

        /// <summary>
        /// Property ids are looked up once and reused for every pair of boots.
        /// </summary>
        private static readonly int LegsTex      = Shader.PropertyToID("_LegsTex");
        private static readonly int LegsBumpMap  = Shader.PropertyToID("_LegsBumpMap");
        private static readonly int LegsMetal    = Shader.PropertyToID("_LegsMetal");

        // The item hashes of the boots this mod adds.
        private static readonly HashSet<int> Hashes = new();
        /// <summary>
        /// Filled by AddShell and read by RenderIcon, keyed by boot id. A boot with no entry keeps
        /// the trousers' icon.
        /// </summary>
        private static readonly Dictionary<string, Material> ShellMaterials = new();

        // The angle the boots' icon is rendered from.
        private static readonly Quaternion IconRotation =
            Quaternion.Euler(15f, 0f, 0f) * Quaternion.Euler(0f, 35f, 0f);

        /// <summary>
        /// Keyed by the body mesh, so every boot worn on the same body shares one built shell. A
        /// null value is cached when the shell cannot be built.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh> Shells = new();
        /// <summary>
        /// One shape is shared by every boot. Changing it affects only shells not yet cached in
        /// Shells.
        /// </summary>
        private static readonly BootShell.Shape Shape = new();

        /// <summary>
        /// Whether boots are given a shell round the foot, set from the BepInEx
        /// config. Off leaves them painted on the leg.
        /// </summary>
        public static bool Shaped { get; set; } = true;

        /// <summary>Whether a hash is one of this mod's boots.</summary>
        public static bool IsBoots(int itemHash) => Hashes.Contains(itemHash);

        /// <summary>
        /// Adds one pair of boots: cloned from the trousers, with the leg texture
        /// swapped for the boots' own, a shell round the foot and a rendered icon.
        /// </summary>
        public static void Add(BootDef def)
        {
            // The "$" prefix marks the name and description as translation keys, filled in by
            // AddTranslations.
            var itemConfig = new ItemConfig { Name = "$" + def.NameToken, Description = "$" + def.DescriptionToken, CraftingStation = def.CraftingStation };
            foreach (var (item, amount, perLevel) in def.Recipe)
                itemConfig.AddRequirement(item, amount, perLevel);

            var customItem = new CustomItem(def.Id, BasePrefab, itemConfig);
            if (!customItem.ItemPrefab)
                throw new InvalidOperationException($"Could not clone {BasePrefab}.");
            // This is the clone's own shared data. It is replaced below, not edited, so the
            // trousers keep their material.
            var shared = customItem.ItemDrop.m_itemData.m_shared;

            if (!shared.m_armorMaterial)
                throw new InvalidOperationException($"{BasePrefab} has no armour material to paint the legs with.");
            if (!shared.m_armorMaterial.HasProperty(LegsTex))
                throw new InvalidOperationException($"{BasePrefab}'s armour material has no leg texture slot.");

            var texture = GownTextures.Load($"{def.Id}_legs.png");

            // One material for both legs: the shader draws them into one map.
            var material = new Material(shared.m_armorMaterial) { name = def.Id + "_legs" };
            material.SetTexture(LegsTex, texture);
            // The trousers' relief and metal maps belong to their own cloth, so they are cleared
            // rather than laid over the boots' texture.
            if (material.HasProperty(LegsBumpMap)) material.SetTexture(LegsBumpMap, null);
            if (material.HasProperty(LegsMetal))   material.SetTexture(LegsMetal,   null);
            shared.m_armorMaterial = material;

            // The boot itself, drawn over the foot and lower leg: a second
            // skinned mesh read from the character's own body, nudged outward
            // along the body's normals. Its material is the vanilla dress's,
            // carrying the boots' texture.
            var shell = AddShell(customItem.ItemPrefab, def, texture);

            var icon = RenderIcon(def);
            if (icon != null) shared.m_icons = new[] { icon };

            // IsBoots matches against this stable hash of the id. The hash is recorded before
            // Jotunn accepts the item.
            Hashes.Add(def.Id.GetStableHashCode());
            // A refusal throws. AddItems catches it, logs it and goes on with the next definition.
            if (!ItemManager.Instance.AddItem(customItem))
                throw new InvalidOperationException($"Jotunn refused to add {def.Id}.");
            DressesPlugin.Log.LogInfo(
                $"Added {def.Id}: cloned from {BasePrefab}, leg texture {texture.width}x{texture.height}, " +
                $"shape: {shell}, icon {(icon != null ? "rendered from the boot shape" : "vanilla (the trousers')")}");
        }

        /// <summary>
        /// The boots' icon, rendered from the shell built on the player's body
        /// mesh with the shell's own material; null, leaving the trousers' icon,
        /// when there is nothing to render.
        /// </summary>
        private static Sprite RenderIcon(BootDef def)
        {
            // This stays null on the early returns, so the finally block destroys only what was
            // created.
            GameObject holder = null;
            try
            {
                if (!ShellMaterials.TryGetValue(def.Id, out var material)) return null; // no shell material: vanilla icon

                // The player's own body: the shell is built from its mesh.
                var model = Resources.FindObjectsOfTypeAll<VisEquipment>()
                    .FirstOrDefault(candidate => candidate && candidate.gameObject.name == "Player"
                        && candidate.m_bodyModel && candidate.m_bodyModel.sharedMesh);
                if (!model) return null; // no world loaded: vanilla icon
                var boots = ShellFor(model.m_bodyModel);
                if (boots == null) return null;

                holder = new GameObject($"{def.Id}_icon");
                var wearer = new GameObject("boots");
                wearer.transform.SetParent(holder.transform, false);
                // The body renderer's own rotation and scale are copied, so the icon's boot stands
                // as it does on the character.
                wearer.transform.localRotation = model.m_bodyModel.transform.localRotation;
                wearer.transform.localScale    = model.m_bodyModel.transform.localScale;
                wearer.AddComponent<MeshFilter>().sharedMesh = boots;
                wearer.AddComponent<MeshRenderer>().sharedMaterial = material;

                // The sprite is taken before the finally block destroys the holder.
                return RenderManager.Instance.Render(new RenderManager.RenderRequest(holder)
                {
                    Rotation           = IconRotation,
                    DistanceMultiplier = 0.9f, // a pair of boots fills less of the frame than a dress
                });
            }
            catch (Exception e)
            {
                DressesPlugin.Log.LogWarning($"Icon render for {def.Id} failed: {e.Message}");
                return null;
            }
            finally
            {
                if (holder) UnityEngine.Object.DestroyImmediate(holder);
            }
        }

        /// <summary>
        /// Adds a boot shell to the trousers prefab: a skinned mesh renderer
        /// under <c>attach_skin</c>, with the vanilla dress's material carrying
        /// the boots' texture. Its mesh is given when the trousers are worn, in
        /// <see cref="Fit"/>. Without a vanilla material to copy the boots stay
        /// painted on the leg only.
        /// </summary>
        private static string AddShell(GameObject prefab, BootDef def, Texture2D texture)
        {
            // The vanilla dress's material, so the shell is drawn with the same
            // shader as the body's cloth.
            var dress = PrefabManager.Instance.GetPrefab("ArmorDress1");
            // Passing true includes inactive children, since the dress prefab's renderer may sit
            // under an inactive holder.
            var skin  = dress ? dress.GetComponentInChildren<SkinnedMeshRenderer>(true) : null;
            if (!skin || !skin.sharedMaterial)
                return "paint only (no vanilla material to copy for the shell)";

            var material = new Material(skin.sharedMaterial) { name = def.Id + "_shell" };
            material.SetTexture("_MainTex", texture);                                  // the boots' cloth, in the dress shader's slot
            if (material.HasProperty("_BumpMap"))          material.SetTexture("_BumpMap",          null);
            if (material.HasProperty("_MetallicGlossMap")) material.SetTexture("_MetallicGlossMap", null);

            // Holder the game moves onto the character's skin when worn;
            // inactive in the prefab itself.
            var attach = new GameObject("attach_skin");
            attach.transform.SetParent(prefab.transform, false);
            // Inactive, so the shell is not drawn on the item lying in the world.
            attach.SetActive(false);

            // The shell's renderer, with no mesh until Fit gives it one.
            var shell = new GameObject(BootShellName);
            shell.transform.SetParent(attach.transform, false);
            shell.AddComponent<SkinnedMeshRenderer>().sharedMaterial = material;

            ShellMaterials[def.Id] = material;
            // Top is in metres, so 0.45 is reported as "45 cm".
            return $"a shell round the foot, {Shape.Top * 100:0} cm high, built when worn";
        }

        /// <summary>
        /// The shell's name in the scene, the one <see cref="Fit"/> looks for
        /// among the worn parts.
        /// </summary>
        private const string BootShellName = "boot_shell";

        /// <summary>
        /// Gives the boot shell in the worn parts the shell built from the
        /// character's own body mesh, so the two line up. Without a boot shape
        /// the shell gets no mesh, and the boots show painted on the leg.
        /// </summary>
        public static void Fit(List<GameObject> parts, SkinnedMeshRenderer body)
        {
            // With Shaped off the mesh is null, which also clears a shell given earlier. So the
            // setting applies the next time boots are put on.
            var mesh = Shaped ? ShellFor(body) : null;
            foreach (var part in parts)
            {
                // Parts destroyed since the list was made compare equal to null in Unity and are
                // skipped.
                if (!part) continue;
                foreach (var smr in part.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    // Only the renderer named by AddShell is touched. Other skinned parts keep
                    // their own meshes.
                    if (smr.name != BootShellName) continue;
                    smr.sharedMesh = mesh;
                    // The body's bounds cover the shell, so it is not culled
                    // while on screen.
                    if (mesh != null) smr.localBounds = body.localBounds;
                }
            }
        }

        /// <summary>The shell of a body mesh, built once per mesh; null if the mesh cannot be read.</summary>
        private static Mesh ShellFor(SkinnedMeshRenderer body)
        {
            var source = body.sharedMesh;
            if (!source) return null;
            if (Shells.TryGetValue(source, out var made)) return made;

            Mesh mesh = null;
            // Reading vertices from a mesh that is not readable fails, so such a mesh gets no
            // shell.
            if (!source.isReadable)
            {
                DressesPlugin.Log.LogWarning($"The body mesh {source.name} cannot be read, so boots on it are paint only.");
            }
            else
            {
                try
                {
                    // A failed build is caught below, so boots on that body fall back to paint
                    // only instead of breaking the equip.
                    mesh = BootShell.Build(source, body.transform.localRotation, body.transform.localScale, Shape);
                    DressesPlugin.Log.LogInfo(
                        $"Boot shell built for body mesh {source.name}: {mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles, " +
                        $"{mesh.bindposes.Length} bind poses (the body has {body.bones.Length} bones)");
                }
                catch (Exception e)
                {
                    DressesPlugin.Log.LogWarning($"The boot shell for {source.name} could not be built, so boots on it are paint only: {e.Message}");
                }
            }
            Shells[source] = mesh; // null is remembered too, so an unreadable mesh is only logged once
            return mesh;
        }
    }
}
