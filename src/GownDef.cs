using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;

namespace Dresses
{
    /// <summary>
    /// One of the game's wool dresses: its own pattern, its own colours, its
    /// own name, cloned from <see cref="BasePrefab"/> with its cloth swapped.
    /// </summary>
    internal sealed class GownDef
    {
        private string _textureId;

        /// <summary>Internal name, also the mod's file names.</summary>
        public string Id { get; set; } = "";
        /// <summary>
        /// The vanilla dress whose armour this one is cloned from
        /// (<c>ArmorDress1</c>-<c>ArmorDress4</c>); <c>ArmorDress3</c> unless set.
        /// </summary>
        public string BasePrefab { get; set; } = "ArmorDress3";
        public string Name  { get; set; } = "";
        public string Description { get; set; } = "";
        public string CraftingStation { get; set; } = CraftingStations.Workbench;
        /// <summary>0 for none. Scales the glow in the authored pattern.</summary>
        public float GlowStrength { get; set; }
        /// <summary>Cut the skirt between the hips and the belt rather than below them.</summary>
        public bool Short { get; set; }
        /// <summary>Cut the skirt wider, so the fabric gathers into folds.</summary>
        public bool Wide { get; set; }
        /// <summary>
        /// Which textures to use, for a variant that shares another's cloth.
        /// Unset means the gown's own <see cref="Id"/>.
        /// </summary>
        public string TextureId
        {
            // An unset value falls back to Id, so a gown that sets nothing uses its own textures.
            get => _textureId ?? Id;
            set => _textureId = value;
        }

        public List<(string item, int amount, int perLevel)> Recipe { get; set; } = new();

        public string NameToken        => "item_" + Id.ToLowerInvariant();
        public string DescriptionToken => NameToken + "_description";

        /// <summary>A copy worn without the chain at the waist or the bracelets at the wrists.</summary>
        public GownDef Plain() => new()
        {
            Id            = Id + "Plain",
            BasePrefab    = "ArmorDress1",
            Name          = "Plain " + Name,
            Description   = Description + " Worn plain, without the chain and bracelets.",
            GlowStrength  = GlowStrength,
            Wide          = Wide,
            CraftingStation = CraftingStation,
            Recipe        = Recipe.ToList(),
            TextureId     = TextureId,
        };
    }
}
