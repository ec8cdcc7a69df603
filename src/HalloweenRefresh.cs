/*
 * Brings objects already in the scene in line with the toggles. At load, prefixes on the Halloween
 * setup methods of some monsters, gnomes and monster orbs store a snapshot of their visuals and
 * sounds in a weak table keyed by component. A postfix applies event swaps per part. When a toggle
 * changes, Refresh rebuilds the menu overlay and reruns the music setup and the swaps. For each
 * remembered object whose state no longer matches, it puts the snapshot back and reruns the setup,
 * which the patched checks now decide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MoonApproved;

/// <summary>
/// Reapplies the Halloween parts to objects already in the scene when a toggle changes. Remembered objects get the
/// state they had before their Halloween setup put back before that setup runs again.
/// </summary>
internal static class HalloweenRefresh
{
    /// <summary>
    /// Entries do not keep their components alive.
    /// </summary>
    private static readonly ConditionalWeakTable<Component, Snapshot> spawned = new();

    private class Snapshot
    {
        public readonly List<(Renderer, Material[])> Materials = new();
        public readonly List<(Sound, AudioClip[], float, float, float)> Sounds = new();
        public AudioSource Voice;
        public float VoicePitch;
        public MeshRenderer OrbMesh;
        /// <summary>
        /// Records whether monsters were in Halloween when the snapshot was taken, before the setup
        /// it precedes ran; Refresh compares against this to skip objects already in the wanted
        /// state.
        /// </summary>
        public bool HalloweenOn = MonstersOn();

        public void Restore()
        {
            // The truthiness test skips renderers destroyed since the snapshot.
            foreach (var (renderer, materials) in Materials)
                if (renderer) renderer.sharedMaterials = materials;

            foreach (var (sound, sounds, pitch, random, volume) in Sounds)
            {
                sound.Sounds = sounds;
                sound.Pitch = pitch;
                sound.PitchRandom = random;
                sound.Volume = volume;
            }

            if (Voice != null) Voice.pitch = VoicePitch;
        }

        public void AddSound(Sound sound)
        {
            if (sound != null) Sounds.Add((sound, sound.Sounds, sound.Pitch, sound.PitchRandom, sound.Volume));
        }
    }

    internal static void Setup(Harmony harmony)
    {
        Prefix(harmony, typeof(EnemyHeadHalloween), "Awake", nameof(RememberHead));
        Prefix(harmony, typeof(EnemyShadowHalloween), "Awake", nameof(RememberShadow));
        Prefix(harmony, typeof(EnemyGnomeStunFly), "Start", nameof(RememberGnome));
        Prefix(harmony, typeof(EnemyValuable), "HalloweenVisualsSetup", nameof(RememberOrb));

        harmony.Patch(AccessTools.Method(typeof(GameEventObjectSwap), "Awake"),
            postfix: new HarmonyMethod(AccessTools.Method(typeof(HalloweenRefresh), nameof(Swap))));
    }

    internal static void Refresh()
    {
        if (!GameManager.instance) return;

        // Remove the menu overlay and let Awake build it again.
        foreach (var overlay in All<MenuLogoHalloweenOverlay>())
        {
            // DestroyImmediate rather than Destroy, because a deferred destroy would leave the old
            // pumpkins in place while Awake builds new ones.
            var pumpkins = overlay.transform.Find("Halloween Overlay");
            if (pumpkins) Object.DestroyImmediate(pumpkins.gameObject);
            Run(overlay, "Awake");
        }

        var music = ConstantMusic.instance;
        if (music && LevelGenerator.Instance && LevelGenerator.Instance.Level)
        {
            // Setup reruns only once a level exists. If it chose a different clip, the private
            // setup flag is cleared; an unchanged clip leaves that flag as Setup left it.
            var clip = Traverse.Create(music).Field<AudioClip>("clip");
            var previousClip = clip.Value;
            music.Setup();
            if (clip.Value != previousClip)
                Traverse.Create(music).Field("setup").SetValue(false);
        }

        // Swaps decide their own part from their parent.
        foreach (var swap in All<GameEventObjectSwap>()) Swap(swap);

        // Only orbs whose pumpkin visibility differs from the wanted state, and whose original
        // mesh was remembered, are reset. The pumpkin is hidden, the remembered mesh becomes the
        // outer mesh again, and the setup reruns so its patched check decides again.
        var pumpkinOrbs = HalloweenParts.IsOn(SemiFunc.GameEventIsHalloween(), HalloweenParts.Orbs);
        foreach (var valuable in All<EnemyValuable>())
            if (valuable.halloweenPumpkin &&
                valuable.halloweenPumpkin.gameObject.activeSelf != pumpkinOrbs &&
                spawned.TryGetValue(valuable, out var state) && state.OrbMesh != null)
            {
                valuable.halloweenPumpkin.gameObject.SetActive(false);
                state.OrbMesh.enabled = true;
                valuable.outerMeshRenderer = state.OrbMesh;
                Run(valuable, "HalloweenVisualsSetup");
            }

        var monsters = MonstersOn();
        foreach (Component enemy in All<EnemyHeadHalloween>().Concat<Component>(All<EnemyShadowHalloween>()))
        {
            // Skips enemies that were never snapshotted, and those whose recorded state already
            // equals the wanted one, such as HalloweenOn true while monsters are still on.
            if (!spawned.TryGetValue(enemy, out var state) || state.HalloweenOn == monsters) continue;

            // Restore comes first so Awake starts from the original materials and sounds. The
            // Awake prefix runs again, but GetValue keeps the first snapshot.
            state.Restore();
            Run(enemy, "Awake");
            state.HalloweenOn = monsters;

            var health = enemy.GetComponentInParent<EnemyParent>(true)?.GetComponentInChildren<EnemyHealth>(true);
            if (health != null)
            {
                // The health Awake is rerun with the enemy. Current health is saved first and
                // written back afterward, so the rerun leaves it unchanged.
                var healthCurrent = Traverse.Create(health).Field<int>("healthCurrent");
                var current = healthCurrent.Value;
                Run(health, "Awake");
                healthCurrent.Value = current;
            }
        }

        foreach (var gnome in All<EnemyGnomeStunFly>())
        {
            if (!spawned.TryGetValue(gnome, out var state) || state.HalloweenOn == monsters) continue;

            state.Restore();
            // LoopSetup is called again with the restored sound instead of a full Awake.
            gnome.halloweenVoice.LoopSetup(gnome.sound);
            state.HalloweenOn = monsters;
        }
    }

    /// <summary>
    /// Used both as the postfix on GameEventObjectSwap.Awake and from Refresh. For example, with
    /// Halloween forced and Decorations off, a prop swap outside an enemy sees Default. Its
    /// Halloween entry then deactivates its activate list and activates its deactivate list.
    /// </summary>
    private static void Swap(GameEventObjectSwap __instance)
    {
        var part = __instance.GetComponentInParent<EnemyParent>(true)
            ? HalloweenParts.Monsters : HalloweenParts.Decorations;
        var gameEvent = HalloweenParts.EventFor(GameManager.instance.currentGameEvent, part);

        foreach (var eventSwap in __instance.eventSwaps)
        {
            if (eventSwap == null) continue;
            var on = eventSwap.gameEvent == gameEvent;
            if (eventSwap.hasObjectsToActivate)
                foreach (var target in eventSwap.objectsToActivate ?? Array.Empty<GameObject>())
                    if (target) target.SetActive(on);
            if (eventSwap.hasObjectsToDeactivate)
                foreach (var target in eventSwap.objectsToDeactivate ?? Array.Empty<GameObject>())
                    if (target) target.SetActive(!on);
        }
    }

    /// <summary>
    /// GetValue adds a snapshot only on the first call for an instance, so rerunning Awake during
    /// Refresh never overwrites the original state with the Halloween state.
    /// </summary>
    private static void RememberHead(EnemyHeadHalloween __instance) => spawned.GetValue(__instance, _ =>
        {
            var snapshot = new Snapshot { Voice = __instance.idleVoice };
            foreach (var renderer in (__instance.faceRenderers ?? Array.Empty<MeshRenderer>())
                         .Concat(__instance.eyeRenderers ?? Array.Empty<Renderer>()))
                if (renderer) snapshot.Materials.Add((renderer, renderer.sharedMaterials));

            if (snapshot.Voice != null) snapshot.VoicePitch = snapshot.Voice.pitch;

            // Remember every Sound field of the controller and the animation system.
            foreach (Component owner in new Component[] { __instance.controller, __instance.animationSystem })
                if (owner)
                    foreach (var field in AccessTools.GetDeclaredFields(owner.GetType())
                                 .Where(field => field.FieldType == typeof(Sound)))
                        snapshot.AddSound((Sound)field.GetValue(owner));
            return snapshot;
        });

    private static void RememberShadow(EnemyShadowHalloween __instance) =>
        spawned.GetValue(__instance, _ =>
        {
            var snapshot = new Snapshot();
            if (__instance.meshParent)
                foreach (var renderer in __instance.meshParent.GetComponentsInChildren<Renderer>(true))
                    snapshot.Materials.Add((renderer, renderer.sharedMaterials));
            return snapshot;
        });

    private static void RememberGnome(EnemyGnomeStunFly __instance) => spawned.GetValue(__instance, _ =>
    {
        var snapshot = new Snapshot();
        snapshot.AddSound(__instance.sound);
        return snapshot;
    });

    /// <summary>
    /// Stores the outer mesh renderer as it is before the setup; Refresh puts it back before
    /// rerunning that setup.
    /// </summary>
    private static void RememberOrb(EnemyValuable __instance) => spawned.GetValue(__instance,
        _ => new Snapshot { OrbMesh = __instance.outerMeshRenderer });

    private static bool MonstersOn() => HalloweenParts.IsOn(SemiFunc.GameEventIsHalloween(), HalloweenParts.Monsters);

    /// <summary>
    /// Includes inactive objects, in no set order, so disabled props and menus are refreshed too.
    /// </summary>
    private static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);

    /// <summary>
    /// Invokes a parameterless method by name on the runtime type, which also reaches private setup
    /// methods.
    /// </summary>
    private static void Run(object target, string method) =>
        AccessTools.Method(target.GetType(), method).Invoke(target, null);

    private static void Prefix(Harmony harmony, Type type, string method, string prefix) =>
        harmony.Patch(AccessTools.Method(type, method), prefix: new HarmonyMethod(AccessTools.Method(typeof(HalloweenRefresh), prefix)));
}
