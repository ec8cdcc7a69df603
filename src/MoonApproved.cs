/*
 * Plugin entry point. It binds the master Halloween toggle, applies the attribute patches, and
 * then registers the per-part patches with the same Harmony instance.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MoonApproved;

[BepInPlugin("Pelvotia_Mods.MoonApproved", MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class MoonApproved : BaseUnityPlugin
{
    internal static MoonApproved Instance { get; private set; } = null!;
    /// <summary>
    /// Valid only after Awake has set Instance.
    /// </summary>
    internal static new ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;
    internal Harmony? Harmony { get; set; }
    internal static ConfigEntry<bool> HalloweenEnabled { get; private set; } = null!;
    /// <summary>
    /// Patch must run before Setup, because Patch creates the Harmony instance that Setup patches
    /// with.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        gameObject.transform.parent = null;
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        HalloweenEnabled = Config.Bind("Seasonal Events", "Enable Halloween", true, "Enables the Halloween event.");
        Patch();
        HalloweenParts.Setup(Config, Harmony);
        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
    }

    internal void Patch()
    {
        Harmony ??= new Harmony(Info.Metadata.GUID);
        Harmony.PatchAll();
    }

    internal void Unpatch()
    {
        Harmony?.UnpatchAll(Harmony.Id);
    }
}
