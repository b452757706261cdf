using System;
using System.Collections.Generic;
using Jotunn.Configs;

namespace Dresses
{
    /// <summary>
    /// One pair of boots, mirroring <see cref="GownDef"/>. A boot cannot be
    /// woven, so it has none of that class's pattern options. Every boot this
    /// mod adds is cloned from the traveller's trousers (<c>ArmorLeatherLegs</c>).
    /// </summary>
    internal sealed class BootDef
    {
        public string Id { get; set; } = "";
        public string Name  { get; set; } = "";
        public string Description { get; set; } = "";
        public string CraftingStation { get; set; } = CraftingStations.Workbench;

        public List<(string item, int amount, int perLevel)> Recipe { get; set; } = new();

        /// <summary>
        /// The key is "item_" plus the lower-cased id, so "SkaBootsLaced" gives
        /// "item_skabootslaced". The description key adds "_description" to that.
        /// </summary>
        public string NameToken        => "item_" + Id.ToLowerInvariant();
        public string DescriptionToken => NameToken + "_description";
    }
}
