/*
 * Lets the player toggle an item slot's dump lock by holding X while hovering over it. This only
 * works while the slot's window is showing and the slot is neither locked nor being dragged. The
 * flag lives in the slot controller's CustomAttributes. After each toggle, every backpack grid
 * flag is copied into XUiC_ElsaTo.BagLockedSlots, the list saved with player data. The prefix
 * always returns true, so the game's own Update still runs afterwards.
 */
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_ItemStack))]
[HarmonyPatch("Update")]
[HarmonyPatch(new[] { typeof(float) })]
public class PatchXUiC_ItemStackUpdate {
    private static bool Prefix(XUiC_ItemStack __instance, ref float _dt, ref bool ___isDragAndDrop, ref bool ___isOver) {
        if (__instance.WindowGroup.isShowing && !__instance.IsLocked && !___isDragAndDrop) {
            if (___isOver) {                
                if (Input.GetKey(KeyCode.X)) {
                    // A zero mark means no toggle has happened yet; after a toggle, the next waits
                    // until the game timer passes five ticks beyond it, so holding X flips the
                    // lock at a limited rate rather than every frame.
                    if (StashBackpackCore.StashBackpackXMarkedTime == 0 || GameTimer.Instance.ticks > StashBackpackCore.StashBackpackXMarkedTime) {                        
                        ___isOver = false;
                        
                        __instance.CustomAttributes.SetBool("IsDumpLocked", !__instance.CustomAttributes.GetBool("IsDumpLocked")); //toggle the lock
                        UpdateBagLockedSlots(__instance.xui.PlayerInventory.GetBackpackItemStacks(), __instance.xui);

                        ___isOver = true;
                        StashBackpackCore.StashBackpackXMarkedTime = GameTimer.Instance.ticks + 5ul;
                    }
                }
            }
        }

        return true;
    }

    // Flags are read from the backpack window's grid controllers by index, not from the hovered
    // slot, so the list mirrors the whole backpack; a null controller leaves its entry as it was.
    private static void UpdateBagLockedSlots(ItemStack[] backpackItemStacks, XUi _xui) {
        XUiC_BackpackWindow win = (XUiC_BackpackWindow)_xui.FindWindowGroupByName("backpack").GetChildById("windowBackpack");
        XUiC_ItemStackGrid itemStackGrid = win.GetChildByType<XUiC_ItemStackGrid>();
        XUiController[] itemControllers = AccessTools.Field(typeof(XUiC_ItemStackGrid), "itemControllers").GetValue(itemStackGrid) as XUiController[];

        for (int i = 0; i < backpackItemStacks.Length; i++) {
            XUiC_ItemStack itemController = (XUiC_ItemStack)itemControllers[i];
            // The list grows with the backpack, which may have gained slots since it was sized.
            if (i >= XUiC_ElsaTo.BagLockedSlots.Count) XUiC_ElsaTo.BagLockedSlots.Add(false);
            if (itemController != null) XUiC_ElsaTo.BagLockedSlots[i] = itemController.CustomAttributes.GetBool("IsDumpLocked");
        }
    }
}
