/*
 * Extends the backpack window with two buttons that move backpack stacks into the open loot
 * container or vehicle storage, skipping dump-locked slots; the matching button moves only items
 * the target already holds. The static BagLockedSlots list is shared with the save and load
 * patches and the X-key toggle. On the first open its flags are copied onto the grid's slot
 * controllers, and BagSize is taken from the grid so the list can be padded or trimmed to match.
 * Init wires both button handlers.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

public class XUiC_ElsaTo : XUiC_BackpackWindow {
    /// <summary>
    /// One flag per backpack slot in grid order, so entry i belongs to itemControllers[i].
    /// </summary>
    public static List<bool> BagLockedSlots = new List<bool>();
    private XUiController btnDump;
    private XUiController btnDumpMatching;
    /// <summary>
    /// Kept per window instance, so flags are pushed to the slots only on the first OnOpen; after
    /// that the controllers' own attributes are the live state.
    /// </summary>
    private bool stashLocksInitiated = false;

    public override void Init() {
        base.Init();

        this.btnDump = base.GetChildById("btnDump");
        this.btnDump.OnPress += new XUiEvent_OnPressEventHandler(this.BtnDump_OnPress);
        this.btnDumpMatching = base.GetChildById("btnDumpMatching");
        this.btnDumpMatching.OnPress += new XUiEvent_OnPressEventHandler(this.BtnDumpMatching_OnPress);
    }
    public override void OnOpen() {
        if (!stashLocksInitiated) {
            XUiC_ItemStackGrid itemStackGrid = base.GetChildByType<XUiC_ItemStackGrid>();
            XUiController[] itemControllers = AccessTools.Field(typeof(XUiC_ItemStackGrid), "itemControllers").GetValue(itemStackGrid) as XUiController[];

            for (int i = 0; i < BagLockedSlots.Count; i++) {
                // A saved list longer than the grid stops here instead of indexing past the
                // controllers.
                if (i >= itemControllers.Length) break;
                XUiC_ItemStack itemController = (XUiC_ItemStack)itemControllers[i];
                if (itemController != null) itemController.CustomAttributes.SetBool("IsDumpLocked", BagLockedSlots[i]);
            }

            // BagSize is static, so only the first sizing adjusts the list: a saved list of 40
            // flags becomes 45 with five false entries for 45 slots, or loses its last five for 35
            // slots.
            if (StashBackpackCore.BagSize == 0) {
                Log.Out("OnOpen - BagSize : " + itemStackGrid.GetSlots().Length.ToString());
                StashBackpackCore.BagSize = itemStackGrid.GetSlots().Length;
                if (StashBackpackCore.BagSize > BagLockedSlots.Count) {
                    Log.Out("OnOpen A - " + BagLockedSlots.Count.ToString());
                    BagLockedSlots.AddRange(new List<bool>(new bool[StashBackpackCore.BagSize - BagLockedSlots.Count]));
                    Log.Out("OnOpen B - " + BagLockedSlots.Count.ToString());
                } else if (StashBackpackCore.BagSize < BagLockedSlots.Count) {
                    Log.Out("OnOpen C - " + BagLockedSlots.Count.ToString());
                    BagLockedSlots.RemoveRange(StashBackpackCore.BagSize, BagLockedSlots.Count - StashBackpackCore.BagSize);
                    Log.Out("OnOpen D - " + BagLockedSlots.Count.ToString());
                }               
            }
            stashLocksInitiated = true;
        }

        base.OnOpen();
    }

    public void BtnDump_OnPress(XUiController _sender, int _mouseButton) {
        StashItems();
    }

    public void BtnDumpMatching_OnPress(XUiController _sender, int _mouseButton) {
        StashItems(true);
    }

    private void StashItems(bool matchItems = false) {
        // A vehicle with storage counts as a target even when no looting window is open.
        bool isVehicle = this.xui.vehicle != null && this.xui.vehicle.GetVehicle().HasStorage();
        XUiV_Window window = base.xui.GetWindow("windowLooting");

        // Even for a vehicle, the looting window and its loot container controller must exist, or
        // nothing is moved.
        if ((base.xui.playerUI.windowManager.IsWindowOpen("looting") && window != null) | isVehicle) {
            XUiC_LootContainer lootController = window?.Controller.GetChildByType<XUiC_LootContainer>();
            if (lootController == null) return;
            TileEntityLootContainer te = AccessTools.Field(typeof(XUiC_LootContainer), "localTileEntity").GetValue(lootController) as TileEntityLootContainer;

            if (!isVehicle) {
                // A missing tile entity stops the dump only when the target is not a vehicle.
                if (te == null) return;
            }

            ItemStack[] inputItems = base.xui.PlayerInventory.GetBackpackItemStacks();

            XUiC_ItemStackGrid itemStackGrid = base.GetChildByType<XUiC_ItemStackGrid>();
            XUiController[] itemControllers = AccessTools.Field(typeof(XUiC_ItemStackGrid), "itemControllers").GetValue(itemStackGrid) as XUiController[];

            for (int i = 0; i < inputItems.Length; i++) {
                XUiC_ItemStack itemController = (XUiC_ItemStack)itemControllers[i];

                ItemStack itemStack = inputItems[i];
                if (itemController != null && !itemController.CustomAttributes.GetBool("IsDumpLocked")) {
                    // Only stacks with an item class whose Id is above zero are moved.
                    if (itemStack != null && itemStack.itemValue != null && itemStack.itemValue.ItemClass != null && itemStack.itemValue.ItemClass.Id > 0) {
                        // A stack stays put unless each present target, the vehicle bag and the
                        // open loot container, already holds its item.
                        if (matchItems) {
                            if (isVehicle && !VehicleHasItem(itemStack.itemValue, base.xui)) {
                                continue;
                            }
                            if (base.xui.lootContainer != null && !base.xui.lootContainer.HasItem(itemStack.itemValue)) {
                                continue;
                            }
                        }

                        if (itemStack.itemValue.ItemClass.Stacknumber.Value > 1) {
                            // The vehicle bag is tried first; the loot container is tried only
                            // when there is no vehicle or the vehicle add returns false.
                            if ((isVehicle && VehicleAddItem(itemStack, base.xui)) || XUiM_LootContainer.AddItem(itemStack, base.xui)) {
                                base.xui.PlayerInventory.Backpack.SetSlot(i, ItemStack.Empty.Clone(), true);
                            }
                            else {
                                // A failed add still rewrites the slot from the same stack object:
                                // with its count if above zero, otherwise as an empty stack.
                                if (itemStack.count > 0) {
                                    base.xui.PlayerInventory.Backpack.SetSlot(i, itemStack, true);
                                }
                                else {
                                    base.xui.PlayerInventory.Backpack.SetSlot(i, ItemStack.Empty.Clone(), true);
                                }
                            }
                        }
                        else {
                            // A non-stackable item keeps its slot when neither target takes it.
                            if ((isVehicle && VehicleAddItem(itemStack, base.xui)) || XUiM_LootContainer.AddItem(itemStack, base.xui)) {
                                base.xui.PlayerInventory.Backpack.SetSlot(i, ItemStack.Empty.Clone(), true);
                            }
                        }
                    }
                }
            }
        }
    }

    public static bool VehicleAddItem(ItemStack _itemStack, XUi _xui) {
        if (_xui.vehicle.bag == null) {
            return false;
        }
        // When stacking onto existing bag stacks leaves a count of zero, this returns false, so
        // the caller tries the loot container next and, for stackable items, empties the slot
        // because the count is zero.
        _xui.vehicle.bag.TryStackItem(0, _itemStack);
        return _itemStack.count > 0 && _xui.vehicle.bag.AddItem(_itemStack);
    }

    public bool VehicleHasItem(ItemValue _item, XUi _xui) {
        // Compares item classes, not full item values, so any slot holding the same kind of item
        // counts as a match.
        for (int slot = 0; slot < _xui.vehicle.bag.GetSlots().Length; slot++) {
            if (_xui.vehicle.bag.GetSlots()[slot].itemValue.ItemClass == _item.ItemClass) {
                return true;
            }
        }
        return false;
    }

}
