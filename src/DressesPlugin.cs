/*
 * Plugin entry point. On load it binds the config, copies the boot-shape and leg-armour settings
 * into static switches and keeps them in step when they change, installs the Harmony patches and
 * registers English names. Item creation waits until the vanilla prefabs exist, then builds each
 * gown and each pair of boots once. Glow, fold-map and diagnostics values are read only then,
 * which is why they need a relaunch.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace Dresses
{
    /// <summary>
    /// Under Jotunn's network check every player must have the mod, with versions matching down to
    /// the minor number.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class DressesPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance, so UnpatchSelf removes only this plugin's
        /// patches.
        /// </summary>
        public const string PluginGuid    = "com.lanbevio.valheim.dresses";
        public const string PluginName    = "Dresses";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Assigned first thing in Awake; the factories log through it, so it is null until then.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        private HarmonyLib.Harmony _harmony;

        /// <summary>
        /// Kept as fields because AddItems reads them later, after Awake has returned.
        /// </summary>
        private ConfigEntry<float> _glow;
        private ConfigEntry<bool> _hideLegArmour;
        private ConfigEntry<bool> _keepVanillaFoldMap;
        private ConfigEntry<bool> _diagnostics;
        private ConfigEntry<bool> _giveItems;

        void Awake()
        {
            Log = Logger;

            // Values outside 0 to 3 are refused by BepInEx; the value is handed to GownFactory
            // once, when items are built.
            _glow = Config.Bind("General", "GlowStrength", 1f,
                new ConfigDescription(
                    "How strongly the lit parts of a gown's pattern glow. 1 is as designed, 0 turns the glow off. " +
                    "Takes effect on the next launch.",
                    new AcceptableValueRange<float>(0f, 3f)));
            // One of the two settings that tracks changes while running, through its
            // SettingChanged handler below.
            _hideLegArmour = Config.Bind("General", "HideLegArmourUnderGowns", true,
                "While a gown from this mod is worn, hide the 3D parts of the leg armour (hip plates, knee guards, " +
                "boot cuffs), which otherwise poke through the skirt at the hips. The trousers and boots painted on " +
                "the legs stay, and the armour still counts. Applies to every character and armour stand you see. " +
                "Takes effect at once.");
            _keepVanillaFoldMap = Config.Bind("Debug", "KeepVanillaFoldMap", false,
                "Use the vanilla dress's fold map unchanged. Normally the woven hem band pressed into it is smoothed " +
                "away, so it does not show under a gown's own hem. Only for comparing the two while testing. " +
                "Takes effect on the next launch.");
            _diagnostics = Config.Bind("Debug", "Diagnostics", false,
                "Write test lines to the log: whether the items and recipes exist, and, each time the chest item " +
                "changes, what the game put on the character and whether the skirt's cloth is running. Also saves " +
                "each rendered icon as a PNG in BepInEx\\Dresses. Takes effect on the next launch.");
            _giveItems = Config.Bind("Debug", "GiveItemsOnSpawn", false,
                "On entering a world, put one of each gown this mod adds into the inventory if the character has " +
                "none. For testing how a gown looks without crafting it. Takes effect on the next launch.");

            // The component lives on the plugin's own GameObject; its two flags are copied once
            // and not updated later.
            var diagnostics = gameObject.AddComponent<GownDiagnostics>();
            diagnostics.LogState = _diagnostics.Value;
            diagnostics.GiveItems = _giveItems.Value;

            // A local is enough here, because the lambda below captures it. BootFactory.Fit reads
            // Shaped each time boots are fitted, so a change shows the next time boots are put on.
            var bootShape = Config.Bind("General", "BootShape", true,
                "Give boots from this mod their shape: a shell round the foot and lower leg, built from the " +
                "character's own body. Off leaves them painted on the leg, with no thickness. Takes effect the next " +
                "time boots are put on.");

            BootFactory.Shaped = bootShape.Value;
            bootShape.SettingChanged += (_, _) => BootFactory.Shaped = bootShape.Value;

            // The current value is set before subscribing, so the switch is right even if the
            // setting never changes.
            LegArmourUnderGown.Enabled = _hideLegArmour.Value;
            _hideLegArmour.SettingChanged += (_, _) => LegArmourUnderGown.Enabled = _hideLegArmour.Value;

            _harmony = new HarmonyLib.Harmony(PluginGuid);
            // The install message is logged only when Install reports success.
            if (LegArmourUnderGown.Install(_harmony))
                Log.LogInfo($"Leg armour is {(_hideLegArmour.Value ? "hidden" : "shown (HideLegArmourUnderGowns is off)")} under gowns.");

            AddTranslations();
            // The items are cloned from vanilla prefabs such as ArmorLeatherLegs and ArmorDress1,
            // which cannot be fetched yet during Awake.
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
        }

        void OnDestroy()
        {
            // Null-conditional, in case Awake stopped before the Harmony instance was created.
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Adds the English names and descriptions of every gown and pair of
        /// boots this mod adds, under their translation keys.
        /// </summary>
        private static void AddTranslations()
        {
            // The indexer overwrites on a repeated key, so a boot sharing a gown's id would
            // replace that gown's name.
            var tokens = new Dictionary<string, string>();
            foreach (var def in GownDefs.All)
            {
                tokens[def.NameToken]        = def.Name;
                tokens[def.DescriptionToken] = def.Description;
            }
            foreach (var def in BootDefs.All)
            {
                tokens[def.NameToken]        = def.Name;
                tokens[def.DescriptionToken] = def.Description;
            }
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", tokens);
        }

        private void AddItems()
        {
            // Unsubscribing first means the items are added once, even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;

            foreach (var def in GownDefs.All)
            {
                // Each item has its own try, so a failure is logged with the full exception and
                // the rest are still added.
                try { GownFactory.Add(def, _glow.Value, _keepVanillaFoldMap.Value, _diagnostics.Value); }
                catch (Exception e) { Log.LogError($"{def.Id} was not added: {e}"); }
            }
            // Boots come after the gowns.
            foreach (var def in BootDefs.All)
            {
                try { BootFactory.Add(def); }
                catch (Exception e) { Log.LogError($"{def.Id} was not added: {e}"); }
            }
        }
    }
}
