/*
 * After the player data file is written, saves the current dump-lock flags to the mod's file.
 */
using HarmonyLib;

[HarmonyPatch(typeof(PlayerDataFile))]
[HarmonyPatch("Write")]
[HarmonyPatch(new[] { typeof(PooledBinaryWriter) })]
public class PatchPlayerDataFileWrite {
    private static void Postfix(PlayerDataFile __instance, PooledBinaryWriter _bw) {
        StashBackpackCore.SaveStashBackpack(XUiC_ElsaTo.BagLockedSlots);
    }

}
