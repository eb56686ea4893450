using HarmonyLib;

[HarmonyPatch(typeof(XUiC_BackpackWindow))]
[HarmonyPatch("BtnSort_OnPress")]
[HarmonyPatch(new[] { typeof(int) })]
public class PatchXUiC_BackpackWindowBtnSort_OnPress {
    private static bool Prefix(XUiC_BackpackWindow __instance) {
        ItemStack itemStack = null;
        if (__instance.xui.AssembleItem.CurrentItemStackController != null) {
            itemStack = __instance.xui.AssembleItem.CurrentItemStackController.ItemStack;
        }
        SortStacks(__instance.xui.PlayerInventory, __instance.xui);
        if (itemStack != null) {
            __instance.GetChildByType<XUiC_ItemStackGrid>().AssembleLockSingleStack(itemStack);
        }
        return false;
    }
    // Locked slots keep their stacks at the same index; all other stacks are merged, sorted and
    // packed into the remaining slots in order.
    private static void SortStacks(XUiM_PlayerInventory _playerInventory, XUi _xui) {
        ItemStack[] inputItems = _playerInventory.GetBackpackItemStacks();
        ItemStack[] outputItemStacks = new ItemStack[inputItems.Length];

        XUiC_BackpackWindow win = (XUiC_BackpackWindow)_xui.FindWindowGroupByName("backpack").GetChildById("windowBackpack");
        XUiC_ItemStackGrid itemStackGrid = win.GetChildByType<XUiC_ItemStackGrid>();
        XUiController[] itemControllers = AccessTools.Field(typeof(XUiC_ItemStackGrid), "itemControllers").GetValue(itemStackGrid) as XUiController[];

        // Pass one: pull locked stacks out, then for each unlocked slot fill it from the next
        // unlocked non-empty slot and top it up with same-type stacks.
        for (int i = 0; i <= inputItems.Length - 1; i++) {
            XUiC_ItemStack itemController = itemControllers[i] as XUiC_ItemStack;
            // Moving a locked stack to the output and emptying its input slot keeps it out of the
            // merge and sort below.
            if (itemController.CustomAttributes.GetBool("IsDumpLocked")) {
                outputItemStacks[i] = inputItems[i];
                inputItems[i] = ItemStack.Empty.Clone();
                if (i == inputItems.Length - 1) break;
                continue;
            }

            // An unlocked position holds an empty stack until it is filled after sorting.
            outputItemStacks[i] = ItemStack.Empty.Clone();
            if (i == inputItems.Length - 1) break;

            if (inputItems[i].IsEmpty()) { // the current slot is empty
                for (int j = i + 1; j < inputItems.Length; j++) { // iterate over the remaining items and...
                    XUiC_ItemStack itemController_j = itemControllers[j] as XUiC_ItemStack;
                    if (!inputItems[j].IsEmpty() && !itemController_j.CustomAttributes.GetBool("IsDumpLocked")) { // ...if a stack is found, swap it with the empty slot
                        inputItems[i] = inputItems[j];
                        inputItems[j] = ItemStack.Empty.Clone();
                        break;
                    }
                }
            }

            if (!inputItems[i].IsEmpty()) {
                ItemClass itemClass = inputItems[i].itemValue.ItemClass;
                int emptySlots = itemClass.Stacknumber.Value - inputItems[i].count; // Get the empty matching slots for the current item in slot
                // Quality items are never merged, and a full stack (emptySlots 0) has nothing to
                // take.
                if (!itemClass.HasQuality && emptySlots != 0) {
                    int n = i + 1;
                    while (n < inputItems.Length) {
                        XUiC_ItemStack itemController_n = itemControllers[n] as XUiC_ItemStack;
                        if (itemController_n.CustomAttributes.GetBool("IsDumpLocked")) {
                            n++;
                            continue;
                        }
                        if (inputItems[i].itemValue.type == inputItems[n].itemValue.type) { // check all the stacks with similar items and move to the same stack
                            // Example: stack size 100, slot holds 70, later stack holds 50; 30
                            // moves, leaving 100 and 20, and merging stops.
                            int val = Utils.FastMin(inputItems[n].count, emptySlots);
                            inputItems[i].count += val;
                            inputItems[n].count -= val; // remove the count from the item in the slot it was removed from
                            emptySlots -= val;

                            if (inputItems[n].count == 0) {
                                inputItems[n] = ItemStack.Empty.Clone();
                            } // if the item stack is all moved, make it an empty stack
                        }
                        if (emptySlots == 0) break;
                        n++;
                    }
                }
            }
        }
        // The sorted array keeps the input length, so it has at least as many entries as there are
        // unlocked slots to fill.
        inputItems = StackSortUtil.SortStacks(inputItems, 0);

        int index = 0; // iterate through the original list, move the items to their new slot, except dump locked items
        // Sorted stacks fill the unlocked positions left to right, and locked positions, empty or
        // not, stay put.
        for (int i = 0; i <= outputItemStacks.Length - 1; i++) { 
            if (!(itemControllers[i] as XUiC_ItemStack).CustomAttributes.GetBool("IsDumpLocked")) { // check the new slot is not a dump locked item
                outputItemStacks[i] = inputItems[index];
                index++;
            }
        }

        // Writing through the bag replaces all backpack slots at once.
        Bag bag = AccessTools.Field(typeof(XUiM_PlayerInventory), "backpack").GetValue(_playerInventory) as Bag;
        bag.SetSlots(outputItemStacks);
    }

}
