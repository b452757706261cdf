/*
 * Lists the boots the plugin adds when the vanilla prefabs become available. Each entry's id,
 * name, description and recipe go to BootFactory.Add and to the English translations.
 */
namespace Dresses
{
    /// <summary>
    /// The boots this mod adds. Each is cloned from the traveller's trousers
    /// (<c>ArmorLeatherLegs</c>).
    /// </summary>
    internal static class BootDefs
    {
        /// <summary>
        /// Boots are added in this order, and the catalogue lists them in this order after the
        /// gowns.
        /// </summary>
        public static readonly BootDef[] All =
        {
            new()
            {
                // The id names the leg texture, here SkaBootsLaced_legs.png, is hashed to mark the
                // item as boots, and is lower-cased into the item_ translation keys.
                Id          = "SkaBootsLaced",
                Name        = "Laced Boots",
                Description = "Dark brown leather boots, laced up the front to just below the knee.",
                Recipe      = { ("DeerHide", 2, 2), ("Blueberries", 2, 0), ("Raspberry", 2, 0) },
            },
            new()
            {
                Id          = "SkaBootsLacedBlack",
                Name        = "Black Laced Boots",
                Description = "Black leather boots, laced up the front to just below the knee, with silver eyelets.",
                Recipe      = { ("DeerHide", 2, 2), ("Coal", 2, 0) },
            },
        };
    }
}
