/*
 * Makes each group of Halloween behaviour follow its own config toggle by rewriting game methods
 * at load. Setup registers the parts in a fixed order. Each Add binds a toggle, scans the declared
 * methods of its types and their nested types, and patches those that test for Halloween. The
 * shared transpiler appends a call after every Halloween test and passes the part's index, so IsOn
 * or EventFor checks that part's toggle at run time. Changing a toggle later calls
 * HalloweenRefresh.Refresh, which reapplies the parts to objects already in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;

namespace MoonApproved;

/// <summary>
/// Gates the game's Halloween branches per part. In every patched method, each call to SemiFunc.GameEventIsHalloween
/// is followed by IsOn for the method's part, and each read of GameManager.currentGameEvent by EventFor.
/// </summary>
internal static class HalloweenParts
{
    private static readonly MethodInfo isHalloween = AccessTools.Method(typeof(SemiFunc), nameof(SemiFunc.GameEventIsHalloween));
    private static readonly MethodInfo currentEvent = AccessTools.PropertyGetter(typeof(GameManager), nameof(GameManager.currentGameEvent));
    /// <summary>
    /// One toggle per part, in registration order; an entry's index is the int written into the
    /// patched code.
    /// </summary>
    private static readonly List<ConfigEntry<bool>> parts = new();
    /// <summary>
    /// Maps each patched method to its part index. It must be filled before Patch runs, because the
    /// transpiler looks the method up here.
    /// </summary>
    private static readonly Dictionary<MethodBase, int> partOf = new();

    // Methods that are never patched, so they always set up their Halloween state.
    private static readonly MethodBase[] alwaysSetUp =
    {
        AccessTools.Method(typeof(ExtractionPoint), "Start"),
        AccessTools.Method(typeof(ValuableObject), "Awake"),
        AccessTools.Method(typeof(EnemyFloater), "HalloweenAwake"),
        AccessTools.Method(typeof(EnemyFloaterHalloweenState), "SpawnData"),
        AccessTools.Method(typeof(EnemyFloaterHalloweenState), "Awake")
    };

    /// <summary>
    /// Part indices kept for HalloweenRefresh, which checks these parts itself.
    /// </summary>
    internal static int Monsters;
    internal static int Orbs;
    internal static int Decorations;

    /// <summary>
    /// Registration order fixes the indices: Menu and Truck 0, Extraction 1, Monsters 2, Monster
    /// Valuables 3, Music 4, Decorations 5.
    /// </summary>
    internal static void Setup(ConfigFile config, Harmony harmony)
    {
        Add(config, harmony, "Menu and Truck",
            "Logo, pumpkins, rain and lighting on the main menu and in the truck.",
            typeof(MenuLogoHalloweenOverlay), typeof(TruckHalloweenRain), typeof(TruckHalloweenLighting));

        Add(config, harmony, "Extraction",
            "The moon tower extraction changes.",
            typeof(ExtractionPoint),
            typeof(ExtractionHalloweenTower), typeof(ExtractionHalloweenBeams),
            typeof(ExtractionHalloweenContact), typeof(ExtractionHalloweenPillars), typeof(ExtractionHalloweenAudio),
            typeof(ValuableObject), typeof(PhysGrabObject));

        Monsters = Add(config, harmony, "Monsters",
            "Halloween looks and sounds on monsters.",
            typeof(EnemyFloater), typeof(EnemyFloaterHalloweenState), typeof(EnemyUpscreamAnim), typeof(EnemyGnomeVoice),
            typeof(EnemyShadowHalloween), typeof(EnemyHeadHalloween));

        Orbs = Add(config, harmony, "Monster Valuables",
            "Pumpkin monster orbs.",
            typeof(EnemyValuable), typeof(PumpkinDeathVisual), typeof(PumpkinCandleLight));

        Add(config, harmony, "Music", "Halloween level music.", typeof(ConstantMusic));

        // No types are given, so nothing is patched; only HalloweenRefresh.Swap reads this toggle,
        // through this index.
        Decorations = Add(config, harmony, "Decorations", "Halloween props by the extraction points.");

        HalloweenRefresh.Setup(harmony);
    }

    /// Returns the index this part's operands evaluate against.
    private static int Add(ConfigFile config, Harmony harmony, string name, string description, params Type[] types)
    {
        var entry = config.Bind("Halloween Parts", name, true, description);
        entry.SettingChanged += (_, _) => HalloweenRefresh.Refresh();

        parts.Add(entry);
        var transpiler = new HarmonyMethod(AccessTools.Method(typeof(HalloweenParts), nameof(Transpiler)));

        var targets = types.SelectMany(WithNested).SelectMany(AccessTools.GetDeclaredMethods);
        foreach (var target in targets)
        {
            if (target.IsAbstract || target.ContainsGenericParameters) continue;
            if (alwaysSetUp.Contains(target)) continue;
            if (!PatchProcessor.GetOriginalInstructions(target).Any(i =>
                    i.Calls(isHalloween) || i.Calls(currentEvent))) continue;
            partOf[target] = parts.Count - 1;
            harmony.Patch(target, transpiler: transpiler);
        }

        return parts.Count - 1;
    }

    private static IEnumerable<Type> WithNested(Type type) =>
        type.GetNestedTypes(AccessTools.all).SelectMany(WithNested).Prepend(type);

    /// <summary>
    /// The original instructions are kept unchanged. After a call that yields the Halloween flag or
    /// the event, the part index is pushed and the helper is called. The helper takes the value and
    /// the index off the stack and leaves its own result where the value was.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
    {
        var part = partOf[original];
        foreach (var instruction in instructions)
        {
            yield return instruction;
            if (instruction.Calls(isHalloween))
            {
                yield return new CodeInstruction(OpCodes.Ldc_I4, part);
                yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(HalloweenParts), nameof(IsOn)));
            }
            else if (instruction.Calls(currentEvent))
            {
                yield return new CodeInstruction(OpCodes.Ldc_I4, part);
                yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(HalloweenParts), nameof(EventFor)));
            }
        }
    }

    /// <summary>
    /// For example, when the game is in Halloween and Monsters is off, a patched monster method
    /// sees false; when the event is off, the toggle never matters.
    /// </summary>
    internal static bool IsOn(bool halloween, int part) => halloween && parts[part].Value;

    /// <summary>
    /// Only Halloween is remapped, to Default, when the part is off; any other event passes through
    /// unchanged.
    /// </summary>
    internal static GameManager.GameEvents EventFor(GameManager.GameEvents gameEvent, int part) =>
        gameEvent == GameManager.GameEvents.Halloween && !parts[part].Value ? GameManager.GameEvents.Default : gameEvent;
}
