/*
 * Tests the gowns. All 60 definitions should become items with a workbench recipe matching their
 * defined resources, and a missing texture should cost only that design and its plain variant. A
 * gown's material should follow the glow and fold-map settings, and wide skirts should be widened
 * outward below a cut that sits higher on short gowns. Every session is disposed at the end of its
 * block, so each setting combination starts from a fresh game.
 */
using System;
using System.IO;
using System.Linq;
using Dresses;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GownTests
    {
        [Fact]
        public void EveryGownIsAnItemWithItsRecipeAndEnglishName()
        {
            using var game = new Session();
            Assert.Equal(60, GownDefs.All.Length);
            foreach (var def in GownDefs.All)
            {
                var recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item && r.m_item.name == def.Id);
                Assert.Equal("piece_workbench", recipe.m_craftingStation.name);
                // Each resource is compared as amount, item name and per-level amount, in the
                // defined order.
                Assert.Equal(def.Recipe.Select(r => $"{r.amount} {r.item} +{r.perLevel}"),
                    recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name} +{r.m_amountPerLevel}"));
            }

            game.Play("enter Ann", "craft SkaDressCrimsonChevron", "craft SkaDressCrimsonChevronPlain");
            Assert.Contains("Crafted Crimson Chevron Gown (SkaDressCrimsonChevron)", game.Printed);
            Assert.Contains("Crafted Plain Crimson Chevron Gown (SkaDressCrimsonChevronPlain)", game.Printed);
            // The plain gown uses ArmorDress1's skirt mesh object itself.
            Assert.Same(Session.Skirt("ArmorDress1").sharedMesh, Session.Skirt("SkaDressCrimsonChevronPlain").sharedMesh);
        }

        [Fact]
        public void AMissingTextureCostsOnlyThatGown()
        {
            // The texture sits in a Textures folder beside the plugin assembly. The finally block
            // moves it back even when an assertion fails, so later tests still find it.
            var texture = Path.Combine(Path.GetDirectoryName(typeof(DressesPlugin).Assembly.Location), "Textures", "SkaDressSunfall.png");
            File.Move(texture, texture + ".away");
            try
            {
                using var game = new Session();
                Assert.Contains("SkaDressSunfall was not added", game.Printed);
                // The plain variant shares the design's texture, so it goes too; the rest stay.
                Assert.False(ObjectDB.instance.GetItemPrefab("SkaDressSunfallPlain"));
                // 58 is 60 minus the design and its plain variant.
                Assert.Equal(58, GownDefs.All.Count(def => ObjectDB.instance.GetItemPrefab(def.Id)));
            }
            finally
            {
                File.Move(texture + ".away", texture);
            }
        }

        [Fact]
        public void AGownsLook_DesignGlowAndFoldMap_FollowsTheSettings()
        {
            using (var game = new Session())
            {
                var skirt = Session.Skirt("SkaDressCrimsonChevron").sharedMaterial;
                Assert.Equal("SkaDressCrimsonChevron", skirt.GetTexture("_MainTex").name);
                Assert.Equal("SkaDressCrimsonChevron", skirt.GetTexture("_EmissionMap").name);
                Assert.Equal("SkaDressCrimsonChevron", Session.Shared("SkaDressCrimsonChevron").m_armorMaterial.GetTexture("_ChestTex").name);
                // At the default GlowStrength of 1, the emission colour's red channel is 1.2.
                Assert.Equal(1.2f, skirt.GetColor("_EmissionColor").r, 4);

                // The hem band's rows are flat; the rest of the map, and the vanilla map itself, stay as they were.
                var vanilla = (Texture2D)Session.Skirt("ArmorDress3").sharedMaterial.GetTexture("_BumpMap");
                var smoothed = ((Texture2D)skirt.GetTexture("_BumpMap")).GetPixels();
                var woven = vanilla.GetPixels();
                // hem is the first eighth of the pixels, which are the bottom rows, since
                // GetPixels runs row by row from the bottom; for a 32x32 map that is 128 pixels,
                // or 4 rows.
                int hem = vanilla.width * vanilla.height / 8;
                // (0.5, 0.5, 1) is a flat normal-map pixel.
                Assert.All(smoothed.Take(hem), pixel => Assert.Equal(new Color(0.5f, 0.5f, 1f), pixel));
                Assert.Equal(woven.Skip(hem), smoothed.Skip(hem));
                // The vanilla hem is not already flat, so the check above would catch a map left
                // unsmoothed.
                Assert.Contains(woven.Take(hem), pixel => pixel.b < 1f);
            }

            using (new Session("[General]", "GlowStrength = 0", "[Debug]", "KeepVanillaFoldMap = true"))
            {
                var skirt = Session.Skirt("SkaDressCrimsonChevron").sharedMaterial;
                Assert.Equal(0f, skirt.GetColor("_EmissionColor").r);
                // With KeepVanillaFoldMap on, the skirt uses the vanilla texture object itself and
                // not a copy.
                Assert.Same(Session.Skirt("ArmorDress3").sharedMaterial.GetTexture("_BumpMap"), skirt.GetTexture("_BumpMap"));
            }
        }

        [Fact]
        public void AWideSkirtWidensBelowItsCut_HigherWhenShort()
        {
            using var game = new Session();
            // This gown is not widened, so it keeps ArmorDress3's mesh object.
            Assert.Same(Session.Skirt("ArmorDress3").sharedMesh, Session.Skirt("SkaDressForestKnot").sharedMesh);

            // HighestWidened pairs a gown's skirt vertices with its base dress's by index. Heights
            // must not change; growth is the ratio of distances from the y axis, minus 1. Vertices
            // grown by more than 1e-4 are sorted by height, growth must not increase going up, and
            // some vertex must lie above the highest widened one. That height is returned.
            float HighestWidened(string gown, string dress)
            {
                var before = Session.Skirt(dress).sharedMesh.vertices;
                var after = Session.Skirt(gown).sharedMesh.vertices;
                float Radius(Vector3 v) => MathF.Sqrt(v.x * v.x + v.z * v.z);
                var spread = before.Select((v, i) => (v.y, grown: Radius(after[i]) / Radius(v) - 1f))
                    .Where(vertex => vertex.grown > 1e-4f).OrderBy(vertex => vertex.y).ToArray();
                Assert.Equal(before.Select(v => v.y), after.Select(v => v.y));
                Assert.NotEmpty(spread);
                // The lower a vertex hangs, the further out it lies.
                for (int i = 1; i < spread.Length; i++) Assert.True(spread[i].grown <= spread[i - 1].grown + 1e-5f);
                Assert.Contains(before, v => v.y > spread[^1].y);
                return spread[^1].y;
            }

            // The short gown, built on ArmorTunic1, starts widening higher than the long one built
            // on ArmorDress3.
            Assert.True(HighestWidened("SkaDressGalaxyVioletShort", "ArmorTunic1") > HighestWidened("SkaDressGalaxyViolet", "ArmorDress3"));
        }
    }
}
