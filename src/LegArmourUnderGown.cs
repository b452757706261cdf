using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Dresses
{
    /// <summary>
    /// Joins the mod to the game's VisEquipment: hides the 3D parts of the leg
    /// armour while a gown of this mod is worn, and fits the boot shell when
    /// this mod's boots are put on.
    /// </summary>
    internal static class LegArmourUnderGown
    {
        /// <summary>
        /// Whether leg armour is hidden under gowns, set from the BepInEx config
        /// and read every frame, so a change applies at once.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// Patches VisEquipment. False, with the reason logged, when the game's
        /// methods are not there or cannot be patched.
        /// </summary>
        public static bool Install(Harmony harmony)
        {
            try
            {
                // AccessTools gives null for a method that is not there, and Patch throws on it.
                harmony.Patch(AccessTools.Method(typeof(VisEquipment), "UpdateEquipmentVisuals"),
                    postfix: new HarmonyMethod(typeof(LegArmourUnderGown), nameof(AfterUpdateEquipmentVisuals)));
                harmony.Patch(AccessTools.Method(typeof(VisEquipment), "SetLegEquipped"),
                    postfix: new HarmonyMethod(typeof(LegArmourUnderGown), nameof(AfterSetLegEquipped)));
                return true;
            }
            catch (Exception e)
            {
                DressesPlugin.Log.LogError($"Could not patch VisEquipment, so leg armour shows under gowns and boots get no shell: {e}");
                return false;
            }
        }

        /// <summary>
        /// Runs after the game updates what a character or armour stand wears,
        /// every frame: the leg parts are hidden under a gown and shown
        /// otherwise, so taking the gown off or the setting's change shows at once.
        /// </summary>
        private static void AfterUpdateEquipmentVisuals(int ___m_currentChestItemHash, List<GameObject> ___m_legItemInstances)
        {
            if (___m_legItemInstances == null) return;
            bool show = !(Enabled && GownFactory.IsGown(___m_currentChestItemHash));
            foreach (var part in ___m_legItemInstances)
            {
                // Parts destroyed since the list was made compare equal to null and are skipped.
                if (!part) continue;
                // Inactive children are included, so a part switched on later is hidden too.
                foreach (var renderer in part.GetComponentsInChildren<Renderer>(true))
                    renderer.enabled = show;
            }
        }

        /// <summary>
        /// Runs after the game changed the leg item: this mod's boots get the
        /// shell built from the wearer's body.
        /// </summary>
        private static void AfterSetLegEquipped(bool __result, int hash, VisEquipment __instance, List<GameObject> ___m_legItemInstances)
        {
            if (__result && BootFactory.IsBoots(hash))
                BootFactory.Fit(___m_legItemInstances, __instance.m_bodyModel);
        }
    }
}
