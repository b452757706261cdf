using System.IO;
using UnityEngine;

namespace Dresses
{
    /// <summary>
    /// Reads the mod's own textures: PNG files in the Textures folder that
    /// ships beside the mod's DLL.
    /// </summary>
    internal static class GownTextures
    {
        // The folder the DLL was loaded from, so the textures are found wherever the mod is installed.
        private static readonly string Folder =
            Path.Combine(Path.GetDirectoryName(typeof(GownTextures).Assembly.Location) ?? "", "Textures");

        /// <summary>
        /// The texture in that file, named after it. A missing file throws, which costs only the
        /// item that asked for it.
        /// </summary>
        public static Texture2D Load(string file)
        {
            // LoadImage gives the texture the image's own size.
            var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
            if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(Folder, file))))
                throw new InvalidDataException($"{file} is not a PNG image.");
            return texture;
        }
    }
}
