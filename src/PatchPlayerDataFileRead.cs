/*
 * After the game reads a player data file, reloads the per-slot dump-lock flags from the mod's own
 * file.
 */
using HarmonyLib;

[HarmonyPatch(typeof(PlayerDataFile))]
[HarmonyPatch("Read")]
[HarmonyPatch(new[] { typeof(PooledBinaryReader), typeof(uint) })]
public class PatchPlayerDataFileRead {
    private static void Postfix(PlayerDataFile __instance, PooledBinaryReader _br, uint _version) {
        XUiC_ElsaTo.BagLockedSlots = StashBackpackCore.LoadStashBackpack();
    }

}
