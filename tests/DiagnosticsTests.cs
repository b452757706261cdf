/*
 * Tests the two debug options. With Diagnostics on, the icons are saved as PNG files at start, and
 * once a character has been in the world a while, each catalogue item's registration and recipe
 * are printed, along with the inventory and the worn slots. With GiveItemsOnSpawn on, a character
 * gets one of each catalogue item in catalogue order until the inventory is full. A per-character
 * file records what was given, so a later entry gives only what is still owed.
 */
using System.IO;
using System.Linq;
using Dresses;
using Xunit;

namespace Tests
{
    public class DiagnosticsTests
    {
        [Fact]
        public void ReportsRegistrationInventoryAndWhatIsWorn_AndSavesTheIcons()
        {
            using var game = new Session("[Debug]", "Diagnostics = true");
            // The icons are already on disk before any character enters.
            Assert.Equal(60, Directory.GetFiles(Path.Combine(game.Folder, "BepInEx", "Dresses"), "*.png").Length);

            // The report only appears after the wait, and it counts 32 free slots for a fresh
            // character.
            game.Play("enter Ann", "wait 4");
            Assert.Contains("[test] SkaDressCrimsonChevron: in the item database, recipe at piece_workbench for 6 DeerHide, 5 Raspberry, " +
                            "not known to this character. Free inventory slots: 32", game.Printed);
            Assert.Contains("[test] SkaBootsLacedBlack: in the item database, recipe at piece_workbench for 2 DeerHide, 2 Coal", game.Printed);
            // 62 is the whole catalogue: the 32 items given plus the 30 left waiting in the next
            // test.
            Assert.Equal(62, game.Printed.Split('\n').Count(line => line.Contains(": in the item database, recipe at")));

            game.Play("craft SkaDressCrimsonChevron", "equip SkaDressCrimsonChevron", "wait 1");
            // One tick after equipping, the worn slots are not yet reported; after two more they
            // are, and the inventory line appears only once.
            Assert.DoesNotContain("Chest slot: SkaDressCrimsonChevron", game.Printed);
            game.Play("wait 2");
            Assert.Single(game.Printed.Split('\n'), line => line.Contains("Inventory: SkaDressCrimsonChevron in slot (0, 0), equipped"));
            Assert.Contains("[test] Leg slot: empty", game.Printed);
            Assert.Contains("[test] Chest slot: SkaDressCrimsonChevron. mesh ArmorDress3_skirt (216 vertices), drawn, material " +
                            "SkaDressCrimsonChevron_skirt, texture SkaDressCrimsonChevron 8x8, fold map ArmorDress3_folds_smoothed 32x32, " +
                            "glow map SkaDressCrimsonChevron 8x8, glow colour RGBA(1.200, 1.200, 1.200, 1.200). " +
                            "Painted on the body: SkaDressCrimsonChevron 8x8. Cloth: 1 component(s), 1 running", game.Printed);
        }

        [Fact]
        public void GivesOneOfEachItemAsRoomAllows_RememberingWhatWasGiven()
        {
            using var game = new Session("[Debug]", "GiveItemsOnSpawn = true");
            game.Play("enter Ann Lee", "wait 4");
            var inventory = Player.m_localPlayer.GetInventory();
            var given = Path.Combine(game.Folder, "BepInEx", "Dresses", "given_Ann_Lee.txt");
            // The 32 free slots take the first 32 catalogue entries in order, and the file holds
            // the same ids, though not necessarily in the same order.
            var first = Catalogue.All.Take(32).Select(e => e.Id).ToArray();
            Assert.Equal(first, inventory.GetAllItems().Select(i => i.m_dropPrefab.name));
            Assert.Equal(first.OrderBy(id => id), File.ReadAllLines(given).OrderBy(id => id));
            Assert.Contains("No room yet for 30 more", game.Printed);

            // Four items are dropped, then the character leaves and enters again.
            var dropped = first.Take(4).ToArray();
            game.Play(dropped.Select(id => "drop " + id).ToArray());
            game.Play("leave", "enter Ann Lee", "wait 4");
            var now = Player.m_localPlayer.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name).ToArray();
            // The dropped four are not given again because the file lists them. The four freed
            // slots take catalogue entries 33 to 36, and the file grows to 36 lines.
            Assert.Equal(32, now.Length);
            Assert.Empty(now.Intersect(dropped));
            Assert.Equal(Catalogue.All.Skip(32).Take(4).Select(e => e.Id), now.Except(first));
            Assert.Equal(36, File.ReadAllLines(given).Length);
        }
    }
}
