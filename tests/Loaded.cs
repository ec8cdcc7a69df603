using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Harmony patches and the scene are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MoonApproved.Tests;

/// <summary>
/// Loads the plug-in once, as the host does, then starts the game. Every setting is on by default;
/// each test leaves the settings and the scene as it found them.
/// </summary>
internal static class Loaded
{
    public static readonly string[] Parts = { "Menu and Truck", "Extraction", "Monsters", "Monster Valuables", "Music", "Decorations" };
    public static readonly MoonApproved Plugin;
    public static readonly string Log;
    public static readonly GameScene Game;

    static Loaded()
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Plugin = new GameObject("BepInEx Manager").AddComponent<MoonApproved>();
        Console.SetOut(console);
        Log = log.ToString();
        Game = new GameScene();
    }

    /// <summary>Runs check with the setting at value, then sets it back.</summary>
    public static void With(string key, bool value, Action check)
    {
        Plugin.Config.Find<bool>(key).Value = value;
        try { check(); }
        finally { Plugin.Config.Find<bool>(key).Value = !value; }
    }

    public static void Run(object target, string method) => AccessTools.Method(target.GetType(), method).Invoke(target, null);

    public static string Material(Renderer renderer) => renderer.sharedMaterials[0].name;

    /// <summary>
    /// Whether each of the part's objects shows Halloween. The truck and the tower are set up again
    /// first, as no refresh reaches them.
    /// </summary>
    public static bool[] Shows(string part)
    {
        foreach (var component in new Component[] { Game.rain, Game.lighting, Game.tower }) Run(component, "Awake");
        bool Pumpkins(GameEventObjectSwap swap) =>
            swap.transform.Find("Pumpkins").gameObject.activeSelf && !swap.transform.Find("Crates").gameObject.activeSelf;
        var head = Game.head;
        var orbMesh = Game.orb.transform.Find("Orb Mesh").GetComponentInChildren<MeshRenderer>(true);
        return part switch
        {
            "Menu and Truck" => new[] { (bool)Game.overlay.transform.Find("Halloween Overlay"), Game.rain.gameObject.activeSelf, Game.lighting.gameObject.activeSelf },
            "Extraction" => new[] { Game.tower.gameObject.activeSelf },
            "Monsters" => new[]
            {
                Material(head.faceRenderers[0]) == "Pumpkin", Material(head.eyeRenderers[0]) == "Pumpkin", head.idleVoice.pitch < 1,
                head.controller.chompSound.Sounds[0].name == "Halloween Chomp",
                Material(Game.shadow.meshParent.GetComponentInChildren<Renderer>(true)) == "Ghost Sheet",
                Game.gnome.sound.Sounds[0].name == "Halloween Gnome Fly", Pumpkins(Game.monsterProps)
            },
            "Monster Valuables" => new[] { Game.orb.halloweenPumpkin.gameObject.activeSelf, Game.orb.outerMeshRenderer == Game.orb.halloweenPumpkin, !orbMesh.enabled },
            "Music" => new[] { Traverse.Create(Game.music).Field<AudioClip>("clip").Value == Game.music.halloweenMusic },
            _ => new[] { Pumpkins(Game.props) }
        };
    }

    public static bool ShowsNone(string part) => Shows(part).All(shown => !shown);
}
