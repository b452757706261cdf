// The start: builds the game's world, loads the mod as BepInEx does and tells Jotunn the prefabs are there, then
// plays the commands read one a line from standard input, running the game's frames, until quit or the input ends.
using System;
using System.IO;
using Dresses;

GameWorld.Start(typeof(DressesPlugin), Directory.GetCurrentDirectory());
string line;
while ((line = Console.ReadLine()) != null && GameWorld.Play(line)) { }
GameWorld.Quit();
