// The start: loads the game's scene, then reads lines of a number of frames and the names of the keys
// held for them (KeyCode names), runs those frames of 1/60 s, and prints what the screen shows.
using System;
using System.Linq;
using UnityEngine;

GameScene.Load();
var frame = 0;
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || !int.TryParse(words[0], out var frames))
        continue;
    Engine.Run(frames, words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray());
    frame += frames;
    var shown = GUI.texts.Where(t => t.Trim() != "").Select(t => t.Replace("\n\n", " / "));
    var meter = GUI.meter < 0 ? "" : $" | meter {GUI.meter:0.00}";
    var counts = string.Join(" ", new[] { "Enemy", "Bullet", "Powerup" }.Select(t => $"{t} {GameObject.FindGameObjectsWithTag(t).Length}"));
    Console.WriteLine($"frame {frame}: {string.Join(" | ", shown)}{meter} | {counts}");
}
