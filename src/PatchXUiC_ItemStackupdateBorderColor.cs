/*
 * Gives dump-locked slots a fixed green selection border: for a locked slot the prefix sets the
 * color, marks the slot dirty and skips the game's own border update.
 */
using HarmonyLib;
using System;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_ItemStack))]
[HarmonyPatch("updateBorderColor")]
[HarmonyPatch(new Type[] { })]
public class PatchXUiC_ItemStackupdateBorderColor {
    private static bool Prefix(XUiC_ItemStack __instance, ref bool ___isDragAndDrop, ref bool ___isOver, ref Color32 ___selectionBorderColor) {
        if (__instance.CustomAttributes.GetBool("IsDumpLocked")) {
            ___selectionBorderColor = new Color32(90, 219, 83, 200);
            __instance.IsDirty = true;
            return false;
        }
        else return true;
    }
}
