/*
 * Builds the mod's fixed list of gown and dress designs and hands it out through All. All flattens
 * the Designs table in its written order, and puts a Plain() variant straight after each design
 * whose BasePrefab is "ArmorDress3". The first read builds the flattened array and stores it in
 * _all, so Plain() runs once per such design, however often All is read. Every later read returns
 * that same array instance, so a change made to it or to its entries through one caller is seen by
 * all the others.
 */
using System.Linq;

namespace Dresses;

/// <summary>
/// The gown and dress designs this mod adds. Each design built on ArmorDress3 is listed together with its plain variant.
/// </summary>
internal static class GownDefs
{
    /// <summary>
    /// SelectMany keeps the order of Designs and only inserts the extra entries. For example,
    /// Crimson Chevron sets BasePrefab to "ArmorDress3", so it gives two entries in a row: the
    /// design, then design.Plain(). Solar Step sets "ArmorTunic1", so it gives just itself. Designs
    /// that leave BasePrefab unset match only if GownDef's own default equals "ArmorDress3".
    /// Designs is already filled by the type's static initialisation when this property first runs,
    /// so the ??= never reads an empty table.
    /// </summary>
    public static GownDef[] All => _all ??= Designs
        .SelectMany(design => design.BasePrefab == "ArmorDress3"
            ? new[] { design, design.Plain() }
            : new[] { design })
        .ToArray();

    /// <summary>
    /// Holds the flattened result of All, and stays null until All is first read. Nothing here ever
    /// resets it, so the list is fixed for the rest of the process once built.
    /// </summary>
    private static GownDef[] _all;

    /// <summary>
    /// The raw designs, before any plain variants are added. Properties an entry leaves out, such
    /// as GlowStrength on Forest Knot or Wide and Short on most entries, keep whatever value
    /// GownDef gives them by default. Each Recipe block is a collection initializer without new, so
    /// its tuples are added to the collection the GownDef instance already holds. The first tuple
    /// of every entry is DeerHide: (6, 6) for the designs without a BasePrefab of "ArmorTunic1",
    /// and (4, 4) for the four that use it.
    /// </summary>
    private static readonly GownDef[] Designs =
    {
        new GownDef
        {
            // Every Id in this table starts with "SkaDress" and is written once, with no two
            // entries sharing an Id. If two designs had the same Id, both would still appear in
            // All, because nothing here checks for duplicates. Of the long gowns, only this entry
            // names "ArmorDress3" itself, which makes it the only design that the shown code
            // proves will get a plain variant.
            Id = "SkaDressCrimsonChevron",
            BasePrefab = "ArmorDress3",
            Name = "Crimson Chevron Gown",
            Description = "A deep red gown with layered chevrons and woven trim at the hem.",
            GlowStrength = 1.2f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressStargazerWeave",
            Name = "Stargazer Weave Gown",
            Description = "An indigo gown with geometric diamonds strung on vertical lines.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Blueberries", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressForestKnot",
            Name = "Forest Knot Gown",
            Description = "A dark green gown with an interlaced gold band down the front.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Resin", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressAuroraFall",
            Name = "Aurora Fall Gown",
            Description = "A night-dark gown with streaks of violet light rising from the hem.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Thistle", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressNorthernStar",
            Name = "Northern Star Gown",
            Description = "A cream and maroon gown with a large star and woven framing.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Dandelion", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressFrostpeakBand",
            Name = "Frostpeak Band Gown",
            Description = "A grey-blue gown with a ridge of snowy peaks and snowflakes at the hem.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Thistle", 3, 0),
                ("Dandelion", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressTwilightTapestry",
            Name = "Twilight Tapestry Gown",
            Description = "A plum gown woven with branching trees over a banded hem.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Blueberries", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressSunfall",
            Name = "Sunfall Gown",
            Description = "A sleeveless gown with radiant lines and a rising sun at the hem.",
            GlowStrength = 0.9f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Dandelion", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressEmberChevron",
            Name = "Ember Chevron Gown",
            Description = "A dark crimson gown with zigzag bands of fire above the hem.",
            GlowStrength = 1.0f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Resin", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressArcaneChevron",
            Name = "Arcane Chevron Gown",
            Description = "A purple sleeveless gown with layered geometrics and a rising chevron.",
            GlowStrength = 1.0f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Blueberries", 3, 0),
                ("Raspberry", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressAstralGrid",
            Name = "Astral Grid Gown",
            Description = "A purple gown ruled with gold lines and strung with diamonds.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Blueberries", 3, 0),
                ("Dandelion", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressAstralVeil",
            Name = "Astral Veil Gown",
            Description = "A night-blue sleeveless gown with starlit motifs and celestial bands.",
            GlowStrength = 0.9f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Blueberries", 3, 0),
                ("Thistle", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressGroveWeave",
            Name = "Grove Weave Gown",
            Description = "A green sleeveless gown with a gold tree, branches and leaf-like forms.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Dandelion", 3, 0),
                ("Resin", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressMosaicTier",
            Name = "Mosaic Tier Gown",
            Description = "A sleeveless gown in layered bands with tilework patterns.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Thistle", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressEmberflame",
            Name = "Emberflame Gown",
            Description = "A black sleeveless gown with red fire rising from the hem.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Raspberry", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressVerdantflame",
            Name = "Verdantflame Gown",
            Description = "A black sleeveless gown with green fire rising from the hem.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Guck", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressFrostflame",
            Name = "Frostflame Gown",
            Description = "A black sleeveless gown with blue fire rising from the hem.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Blueberries", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressDuskflame",
            Name = "Duskflame Gown",
            Description = "A black sleeveless gown with purple fire rising from the hem.",
            GlowStrength = 0.8f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Thistle", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressEmberSwirl",
            Wide = true,
            Name = "Ember Swirl Gown",
            Description = "A red gown with one great swirl of fire sweeping across the front.",
            GlowStrength = 1.0f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Resin", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressAutumnVine",
            Wide = true,
            Name = "Autumn Vine Gown",
            Description = "A cream and red gown with a leafy vine climbing across the front, over a woven border.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Dandelion", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressVerdantSpiral",
            Wide = true,
            Name = "Verdant Spiral Gown",
            Description = "A green gown with a pale spiralling vine and small flowers.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Dandelion", 3, 0),
                ("Resin", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressEmberScroll",
            Wide = true,
            Name = "Ember Scroll Gown",
            Description = "A dark red sleeveless gown with flowing scrollwork and a band of waves at the hem.",
            GlowStrength = 0.9f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Raspberry", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressRiverCurrent",
            Wide = true,
            Name = "River Current Gown",
            Description = "A teal sleeveless gown with curling waves winding round the skirt.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Blueberries", 3, 0),
                ("Guck", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressThornBloom",
            Wide = true,
            Name = "Thorn Bloom Gown",
            Description = "A plum sleeveless gown with a gold thorned vine and red blooms.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 3, 0),
                ("Thistle", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressCherryBlossom",
            Wide = true,
            Name = "Cherry Blossom Gown",
            Description = "A white gown with a gold branch in red blossom climbing across the front.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Raspberry", 5, 0),
                ("Dandelion", 2, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressMidnightBlossom",
            Wide = true,
            Name = "Midnight Blossom Gown",
            Description = "A black gown with a gold branch in pink blossom climbing across the front.",
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Raspberry", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressGalaxyPink",
            Wide = true,
            Name = "Galaxy Pink Gown",
            Description = "A black gown with pink and violet nebula clouds and glowing stars drifting round the skirt.",
            GlowStrength = 0.7f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Raspberry", 3, 0),
                ("Blueberries", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressGalaxyViolet",
            Wide = true,
            Name = "Galaxy Violet Gown",
            Description = "A black gown crossed by a wisp of purple and blue nebula and its stars, with purple trim.",
            GlowStrength = 0.6f,
            Recipe =
            {
                ("DeerHide", 6, 6),
                ("Coal", 3, 0),
                ("Thistle", 3, 0),
                ("Blueberries", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressGalaxyVioletShort",
            BasePrefab = "ArmorTunic1",
            Short = true,
            Wide = true,
            Name = "Galaxy Violet Dress",
            Description = "A short black dress crossed by a wisp of purple and blue nebula and its stars, with purple trim.",
            GlowStrength = 0.6f,
            Recipe =
            {
                ("DeerHide", 4, 4),
                ("Coal", 2, 0),
                ("Thistle", 2, 0),
                ("Blueberries", 2, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressDiamondLattice",
            BasePrefab = "ArmorTunic1",
            Short = true,
            Name = "Diamond Lattice Dress",
            Description = "A short sleeveless dress with a diamond lattice and a stepped band at the hem.",
            GlowStrength = 0.9f,
            Recipe =
            {
                ("DeerHide", 4, 4),
                ("Raspberry", 3, 0),
                ("Blueberries", 3, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressRitualMini",
            BasePrefab = "ArmorTunic1",
            Short = true,
            Name = "Ritual Mini Dress",
            Description = "A compact, festive short dress with bold zigzag bands.",
            GlowStrength = 1.0f,
            Recipe =
            {
                ("DeerHide", 4, 4),
                ("Raspberry", 5, 0),
            },
        },
        new GownDef
        {
            Id = "SkaDressSolarStep",
            BasePrefab = "ArmorTunic1",
            Short = true,
            Name = "Solar Step Dress",
            Description = "A short red dress with a stepped band of fire at the hem and a sun on each hip.",
            GlowStrength = 0.9f,
            Recipe =
            {
                ("DeerHide", 4, 4),
                ("Raspberry", 3, 0),
                ("Dandelion", 3, 0),
            },
        },
    };
}
