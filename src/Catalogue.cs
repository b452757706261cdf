using System.Linq;

namespace Dresses
{
    /// <summary>Every item this mod adds, gowns first and then boots, by id and name.</summary>
    internal static class Catalogue
    {
        private static Entry[] _all;

        /// <summary>
        /// Built on first use and kept for good. Gowns come before boots, in their definition
        /// order.
        /// </summary>
        public static Entry[] All => _all ??= GownDefs.All
            .Select(def => new Entry { Id = def.Id, Name = def.Name })
            .Concat(BootDefs.All.Select(def => new Entry { Id = def.Id, Name = def.Name }))
            .ToArray();

        public sealed class Entry
        {
            public string Id = "";
            public string Name = "";
        }
    }
}
