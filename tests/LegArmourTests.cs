/*
 * Checks that leg armour parts are disabled while one of this mod's gowns is worn, shown and
 * hidden again as the setting flips without re-equipping, shown after the gown comes off, and
 * never hidden under a vanilla dress.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LegArmourTests
    {
        [Fact]
        public void LegArmourIsHiddenUnderAGownOfThisMod_AndTheSettingAppliesAtOnceBothWays()
        {
            using var game = new Session();
            game.Play("enter Ann", "craft ArmorBronzeLegs", "craft ArmorDress1", "craft SkaDressCrimsonChevron", "equip ArmorBronzeLegs");
            // Inactive renderers are included and only enabled is read, so hidden parts must be
            // disabled renderers and not missing ones.
            bool[] Shown() => Player.m_localPlayer.GetComponentsInChildren<Renderer>(true)
                .Where(r => r.name is "hip_plates" or "knee_guards").Select(r => r.enabled).ToArray();
            Assert.Equal(new[] { true, true }, Shown());

            game.Play("equip SkaDressCrimsonChevron");
            Assert.Equal(new[] { false, false }, Shown());
            game.Play("set General.HideLegArmourUnderGowns false");
            Assert.Equal(new[] { true, true }, Shown());
            game.Play("set General.HideLegArmourUnderGowns true");
            Assert.Equal(new[] { false, false }, Shown());
            game.Play("unequip SkaDressCrimsonChevron");
            Assert.Equal(new[] { true, true }, Shown());

            // ArmorDress1 is a vanilla dress, so the armour stays shown.
            game.Play("equip ArmorDress1");
            Assert.Equal(new[] { true, true }, Shown());
        }
    }
}
