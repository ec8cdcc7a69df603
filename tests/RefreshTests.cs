/*
 * xUnit tests that switch a named option to false through With, check the game objects from
 * Loaded.Game inside the callback, then check them again once it returns. Private fields are read
 * and written through Harmony's Traverse. Each test undoes what it changed (health, the level, the
 * game manager, objects it created) in a finally block, so later tests start from the same state.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static MoonApproved.Tests.Loaded;
using Object = UnityEngine.Object;

namespace MoonApproved.Tests;

public class RefreshTests
{
    [Fact]
    public void MonstersOffAndOnRestyleAHurtMonsterAndKeepItsHealth()
    {
        var head = Game.head;
        // Setting the private health to 40 makes the head a hurt monster, so the checks show that
        // restyling in either direction keeps 40.
        var healthCurrent = Traverse.Create(Game.health).Field<int>("healthCurrent");
        healthCurrent.Value = 40;
        try
        {
            With("Monsters", false, () =>
            {
                Assert.Equal(("Head Skin", "Head Eyes", 1f), (Material(head.faceRenderers[0]), Material(head.eyeRenderers[0]), head.idleVoice.pitch));
                Assert.Equal(("Chomp", "Hiss"), (head.controller.chompSound.Sounds[0].name, head.animationSystem.hissSound.Sounds[0].name));
                Assert.Equal(40, healthCurrent.Value);
            });
            Assert.Equal(("Pumpkin", "Pumpkin", 0.75f), (Material(head.faceRenderers[0]), Material(head.eyeRenderers[0]), head.idleVoice.pitch));
            Assert.Equal("Halloween Chomp", head.controller.chompSound.Sounds[0].name);
            Assert.Equal(40, healthCurrent.Value);
        }
        finally
        {
            // Puts health back to 100 even if an assertion fails.
            healthCurrent.Value = 100;
        }
    }

    [Fact]
    public void OverlayIsRebuiltOnceWhileMenuAndTruckIsOn()
    {
        // Passing true includes inactive children, so a second rebuilt overlay would be counted
        // and the result would be 2.
        int Overlays() => Game.overlay.GetComponentsInChildren<Transform>(true).Count(child => child.gameObject.name == "Halloween Overlay");
        With("Menu and Truck", false, () => Assert.Equal(0, Overlays()));
        // Exactly one overlay after Menu and Truck is back on means it was rebuilt once, not
        // stacked.
        With("Decorations", false, () => Assert.Equal(1, Overlays()));
    }

    [Fact]
    public void MusicSetupRerunsOnceALevelExistsAndClearsTheFlagOnlyForANewClip()
    {
        var setup = Traverse.Create(Game.music).Field<bool>("setup");
        var clip = Traverse.Create(Game.music).Field<AudioClip>("clip");
        With("Music", false, () =>
        {
            Assert.Equal((false, "Level Music"), (setup.Value, clip.Value.name));
            // The nested toggle happens while a level exists, so setup reads true again.
            With("Decorations", false, () => Assert.True(setup.Value));
        });
        var level = LevelGenerator.Instance.Level;
        // Without a level, the Music toggle is only checked for restoring the Halloween clip;
        // finally puts the level back.
        LevelGenerator.Instance.Level = null;
        try
        {
            With("Music", false, () => Assert.Equal("Halloween Music", clip.Value.name));
        }
        finally
        {
            LevelGenerator.Instance.Level = level;
        }
    }

    [Fact]
    public void RefreshPassesOverWhatItNeverRememberedDestroyedRenderersAndAMissingGameManager()
    {
        var sleeping = new GameObject("Sleeping Head");
        sleeping.SetActive(false);
        // The head is never activated, so the refresh has to pass over it.
        sleeping.AddComponent<EnemyHeadHalloween>();
        var shadow = new GameObject("Second Shadow");
        shadow.SetActive(false);
        shadow.AddComponent<EnemyShadowHalloween>().meshParent = shadow.transform;
        var body = shadow.AddComponent<MeshRenderer>();
        body.sharedMaterials = new[] { new Material("Body") };
        var cloth = new GameObject("Cloth");
        cloth.transform.parent = shadow.transform;
        cloth.AddComponent<MeshRenderer>();
        shadow.SetActive(true);
        // The child renderer is destroyed after activation, so the refresh meets a destroyed
        // renderer.
        Object.DestroyImmediate(cloth);
        var manager = GameManager.instance;
        try
        {
            With("Monsters", false, () => Assert.Equal("Body", Material(body)));
            // Turning Monsters back on gives the shadow body the Ghost Sheet material.
            Assert.Equal("Ghost Sheet", Material(body));
            GameManager.instance = null;
            // With no GameManager the toggle must still finish without throwing.
            With("Monsters", false, () => { });
            GameManager.instance = manager;
            Assert.All(Parts, part => Assert.True(Shows(part).All(shown => shown), part));
        }
        finally
        {
            GameManager.instance = manager;
            Object.DestroyImmediate(sleeping);
            Object.DestroyImmediate(shadow);
        }
    }
}
