/*
 * Plays the host's part: loads the plug-in as BepInEx does, applies the saved settings given as
 * arguments, starts the game stand-in and prints what its objects show. Each line of standard input
 * then changes one setting, as the game's config menu would, and the report is printed again.
 */
using System;
using HarmonyLib;
using UnityEngine;

var plugin = new GameObject("BepInEx Manager").AddComponent<MoonApproved.MoonApproved>();
foreach (var setting in args) Apply(setting);
var game = new GameScene();
Report();
while (Console.ReadLine() is { } line)
    if (Apply(line)) Report();

bool Apply(string setting)
{
    var (key, value) = setting.Split('=') is [var k, var v] ? (k, v) : (setting, "");
    var entry = plugin.Config.Find<bool>(key);
    if (entry == null || value is not ("on" or "off"))
    {
        Console.WriteLine(entry == null ? $"Unknown setting '{key}', skipped." : $"'{value}' is not on or off, skipped.");
        return false;
    }
    entry.Value = value == "on";
    return true;
}

void Report()
{
    string Shown(GameObject gameObject) => gameObject.activeSelf ? "shown" : "hidden";
    string Material(Renderer renderer) => renderer.sharedMaterials[0].name;
    string Swap(GameEventObjectSwap swap) => swap.transform.Find("Pumpkins").gameObject.activeSelf ? "pumpkins" : "crates";
    var head = game.head;
    Console.WriteLine($"Event: {GameManager.instance.currentGameEvent}");
    Console.WriteLine($"  Menu and Truck: overlay pumpkins {(game.overlay.transform.Find("Halloween Overlay") ? "shown" : "hidden")}, " +
                      $"rain {Shown(game.rain.gameObject)}, light {Shown(game.lighting.gameObject)}");
    Console.WriteLine($"  Extraction: moon tower {Shown(game.tower.gameObject)}");
    Console.WriteLine($"  Monsters: head {Material(head.faceRenderers[0])}, voice pitch {head.idleVoice.pitch}, " +
                      $"sound {head.controller.chompSound.Sounds[0].name}; shadow {Material(game.shadow.meshParent.GetComponentInChildren<Renderer>(true))}; " +
                      $"gnome sound {game.gnome.sound.Sounds[0].name}");
    Console.WriteLine($"  Monster Valuables: orb shows {game.orb.outerMeshRenderer.gameObject.name}");
    Console.WriteLine($"  Music: {Traverse.Create(game.music).Field<AudioClip>("clip").Value.name}");
    Console.WriteLine($"  Decorations: props {Swap(game.props)}, monster props {Swap(game.monsterProps)}");
}
