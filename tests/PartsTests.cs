using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static MoonApproved.Tests.Loaded;
using Events = GameManager.GameEvents;

namespace MoonApproved.Tests;

public class PartsTests
{
    [Fact]
    public void AwakeBindsTheSettingsPatchesTheGameAndLogs()
    {
        var enable = Plugin.Config.Find<bool>("Enable Halloween");
        Assert.Equal(("Seasonal Events", true), (enable.Section, enable.Value));
        Assert.All(Parts, key => Assert.Equal(("Halloween Parts", true), (Plugin.Config.Find<bool>(key).Section, Plugin.Config.Find<bool>(key).Value)));
        Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(GameManager), "CheckForSeasonalEvent")));
        Assert.Contains("Pelvotia_Mods.MoonApproved v1.1.2 has loaded!", Log);
    }

    [Fact]
    public void SeasonalCheckIsForcedToHalloweenOnlyWhileEnabled()
    {
        // The expected event with the setting off is the real seasonal one: run in October it is
        // Halloween, in March it is Default.
        var seasonal = DateTime.Now.Month == 10 ? Events.Halloween : Events.Default;
        With("Enable Halloween", false, () =>
        {
            Run(GameManager.instance, "CheckForSeasonalEvent");
            Assert.Equal(seasonal, GameManager.instance.currentGameEvent);
        });
        // With has set Enable Halloween back to on by now, so the same check must give Halloween
        // whatever the month.
        Run(GameManager.instance, "CheckForSeasonalEvent");
        Assert.Equal(Events.Halloween, GameManager.instance.currentGameEvent);
    }

    [Fact]
    public void EachPartGatesOnlyItsOwnObjects()
    {
        foreach (var off in Parts)
            With(off, false, () =>
            {
                // Shows gives true where an object shows Halloween, so with Music off,
                // Shows("Music") must be all false and every other part all true.
                foreach (var part in Parts) Assert.True(Shows(part).All(shown => shown == (part != off)), $"{part} with {off} off");
            });
        // Each With has turned its part back on, so all parts must show Halloween again.
        Assert.All(Parts, part => Assert.True(Shows(part).All(shown => shown), part));
    }

    [Fact]
    public void OutsideHalloweenNoSettingTurnsAnythingOn()
    {
        GameManager.instance.GameEventSet(Events.Default);
        try
        {
            // The empty check only flips Decorations off and back on, so each change raises
            // SettingChanged before the parts are read.
            With("Decorations", false, () => { });
            Assert.All(Parts, part => Assert.True(ShowsNone(part), part));
        }
        finally
        {
            GameManager.instance.GameEventSet(Events.Halloween);
            // The same flip after putting Halloween back, so later tests start from a Halloween
            // scene.
            With("Decorations", false, () => { });
        }
    }

    [Fact]
    public void OnlyHalloweenIsGatedAndOnlyByItsOwnPart()
    {
        // Music is registered fifth, at index 4.
        With("Music", false, () =>
        {
            Assert.False(HalloweenParts.IsOn(true, 4));
            Assert.Equal(Events.Default, HalloweenParts.EventFor(Events.Halloween, 4));
            // Index 5, Decorations, stays on while Music is off, so one part's setting gates no
            // other index.
            Assert.True(HalloweenParts.IsOn(true, 5));
            Assert.Equal(Events.Halloween, HalloweenParts.EventFor(Events.Halloween, 5));
        });
        Assert.True(HalloweenParts.IsOn(true, 4));
        // A non-Halloween event is never turned on, and EventFor passes Default through unchanged.
        Assert.False(HalloweenParts.IsOn(false, 4));
        Assert.Equal(Events.Default, HalloweenParts.EventFor(Events.Default, 4));
    }

    [Fact]
    public void ExemptSetupsAreNeverPatchedAndKeepSeeingHalloween()
    {
        var exempt = new[]
        {
            (typeof(ExtractionPoint), "Start"), (typeof(ValuableObject), "Awake"), (typeof(EnemyFloater), "HalloweenAwake"),
            (typeof(EnemyFloaterHalloweenState), "SpawnData"), (typeof(EnemyFloaterHalloweenState), "Awake")
        };
        Assert.All(exempt, method => Assert.Null(Harmony.GetPatchInfo(AccessTools.Method(method.Item1, method.Item2))));
        // The tower's Awake is patched, so the null results above come from the methods
        // themselves.
        Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(ExtractionHalloweenTower), "Awake")));
        // The nested With puts Monsters back first, then Extraction.
        With("Extraction", false, () => With("Monsters", false, () =>
        {
            Run(Game.extractionPoint, "Start");
            Run(Game.valuable, "Awake");
            Run(Game.floater, "Awake");
            Run(Game.floaterState, "Awake");
            Assert.True(Game.extractionPoint.halloween && Game.valuable.halloween && Game.floater.halloween &&
                        Game.floaterState.halloween && Game.floaterState.spawnHalloween);
        }));
    }

    [Fact]
    public void SwapPassesOverNullEntriesAndListsWhoseFlagIsOff()
    {
        var stayHidden = new GameObject("Stays Hidden");
        stayHidden.SetActive(false);
        var stayShown = new GameObject("Stays Shown");
        // Swap made one entry at index 0, so these two land at 1 and 2, the range removed below.
        // The second keeps both has-flags false, so neither of its lists may be applied.
        Game.props.eventSwaps.Add(null);
        Game.props.eventSwaps.Add(new GameEventObjectSwap.EventSwap
        {
            gameEvent = Events.Default, objectsToActivate = new[] { stayHidden }, objectsToDeactivate = new[] { stayShown }
        });
        try
        {
            With("Decorations", false, () => Assert.False(stayHidden.activeSelf || !stayShown.activeSelf));
        }
        finally
        {
            Game.props.eventSwaps.RemoveRange(1, 2);
            // DestroyImmediate takes both objects off the live list, so later scene searches don't
            // return them.
            UnityEngine.Object.DestroyImmediate(stayHidden);
            UnityEngine.Object.DestroyImmediate(stayShown);
        }
    }
}
