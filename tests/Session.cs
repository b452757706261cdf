using System;
using System.IO;
using Dresses;
using UnityEngine;
using Xunit;

// The game's world is one for the whole process, as it is in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the stand-in game, started as the start starts it (GameWorld.Start) in a fresh folder, with any
    /// config lines written first; it keeps what the run prints, and quitting destroys the plugin.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        private readonly StringWriter _printed = new();
        private readonly TextWriter _console = Console.Out;

        public Session(params string[] config) : this(null, config) { }

        public Session(string folder, string[] config)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("dresses").FullName;
            if (config.Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                File.WriteAllLines(ConfigFile, config);
            }
            Console.SetOut(_printed);
            GameWorld.Start(typeof(DressesPlugin), Folder);
        }

        public string Folder { get; }
        public string ConfigFile => Path.Combine(Folder, "BepInEx", "config", DressesPlugin.PluginGuid + ".cfg");
        public string Printed => _printed.ToString();

        public void Play(params string[] lines)
        {
            foreach (var line in lines) GameWorld.Play(line);
        }

        public static ItemDrop.SharedData Shared(string item) =>
            ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.m_shared;

        public static SkinnedMeshRenderer Skirt(string item) =>
            ObjectDB.instance.GetItemPrefab(item).transform.Find("attach_skin").GetComponentInChildren<SkinnedMeshRenderer>(true);

        public void Dispose()
        {
            GameWorld.Quit();
            Console.SetOut(_console);
        }
    }
}
