/*
 * Checks the plugin's start and quit. A session loads the plugin, which writes every setting with
 * its default, description and range, and patches VisEquipment.UpdateEquipmentVisuals under the
 * plugin's id. Disposing the session removes the postfix. A second session on the same folder
 * reads the edited file back and clamps an out-of-range glow.
 */
using System.IO;
using Dresses;
using HarmonyLib;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsAsTheStartLoadsIt_BindsItsSettings_AndUnpatchesOnQuit()
        {
            // The method is fetched before the first session so its patches can still be checked
            // after that session is disposed.
            var updates = AccessTools.Method(typeof(VisEquipment), "UpdateEquipmentVisuals");
            string folder;
            using (var game = new Session())
            {
                folder = game.Folder;
                Assert.Contains("Leg armour is hidden under gowns.", game.Printed);
                var config = File.ReadAllText(game.ConfigFile);
                foreach (var setting in new[] { "GlowStrength = 1", "HideLegArmourUnderGowns = true", "BootShape = true",
                             "KeepVanillaFoldMap = false", "Diagnostics = false", "GiveItemsOnSpawn = false" })
                    Assert.Contains(setting, config);
                Assert.Contains("## How strongly the lit parts of a gown's pattern glow.", config);
                Assert.Contains("# Acceptable value range: From 0 to 3", config);
                Assert.Contains(DressesPlugin.PluginGuid, Harmony.GetPatchInfo(updates).Owners);

                // 7 is above the 0 to 3 range, and the change is written while the session is
                // open, so it is only read at the next start.
                File.WriteAllText(game.ConfigFile, config.Replace("GlowStrength = 1", "GlowStrength = 7"));
            }
            Assert.Empty(Harmony.GetPatchInfo(updates).Postfixes);

            // The next start reads the file back, kept within 0..3.
            using (var game = new Session(folder, new string[0]))
            {
                Assert.Contains("GlowStrength = 3", File.ReadAllText(game.ConfigFile));
                // The glow colour is 1.2 per unit of GlowStrength, so the clamped 3 gives 3.6.
                Assert.Equal(1.2f * 3f, Session.Skirt("SkaDressCrimsonChevron").sharedMaterial.GetColor("_EmissionColor").r, 4);
            }
        }
    }
}
