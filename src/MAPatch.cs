/*
 * Forces the Halloween event after the game's seasonal check whenever the toggle is on; otherwise
 * the game's choice stands.
 */
using HarmonyLib;

namespace MoonApproved;

[HarmonyPatch(typeof(GameManager))]
internal static class MAPatch
{
    [HarmonyPostfix]
    [HarmonyPatch("CheckForSeasonalEvent")]
    private static void CheckForSeasonalEvent_Postfix(GameManager __instance)
    {
        if (!MoonApproved.HalloweenEnabled.Value) return;

        __instance.GameEventSet(GameManager.GameEvents.Halloween);
    }
}
