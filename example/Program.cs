// Plays the game's part for ElsaTo. Loads the mod from its folder, builds the player's
// UI, reads the saved player data if there is any, opens the backpack, then takes the player's
// actions as typed commands, one a line.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program {
    private static XUi xui;

    public static void Main(string[] _args) {
        new ItemClass("wood", 10, false);
        new ItemClass("stone", 10, false);
        new ItemClass("pickaxe", 1, true);
        string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // With no argument, the mods folder is taken from four levels above the build output, in
        // src/bin/Mods.
        ModManager.LoadMods(_args.Length > 0 ? _args[0] : Path.Combine(baseDirectory, "../../../../src/bin/Mods"));
        // This must come after LoadMods. The XUi constructor applies each loaded mod's windows.xml
        // and looks up controller classes in the loaded assemblies, so a UI built earlier would
        // lack the mod's windows and buttons.
        xui = new XUi(8);
        string saveFile = Path.Combine(baseDirectory, "Saves/Player.dat");
        if (File.Exists(saveFile)) {
            PlayerDataFile playerData = new PlayerDataFile();
            playerData.Load(saveFile);
            // The saved array replaces the backpack's slots. The slot controllers read the
            // backpack by slot number, so they show the saved stacks.
            xui.PlayerInventory.Backpack.SetSlots(playerData.bag);
        }
        // XUi.Update only updates groups that are showing, so without this call the backpack slots
        // would never refresh their borders.
        xui.playerUI.windowManager.Open("backpack");
        Show();
        Console.WriteLine("commands: put SLOT ITEM COUNT, lock SLOT, sort, loot [ITEM COUNT]..., vehicle [ITEM COUNT]..., dump, match, save, quit");
        for (string line; (line = Console.ReadLine()) != null;) {
            // Null separators split on any whitespace, and empty entries are dropped, so "put  2
            // wood 5" gives four words and a blank line gives none.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try {
                Run(words, saveFile);
            } catch (ArgumentException e) {
                Console.WriteLine(e.Message);
                continue;
            }
            // The game runs on between commands, past the lock cooldown.
            GameTimer.Instance.ticks += 6;
            Show();
        }
    }

    private static void Run(string[] _words, string _saveFile) {
        XUiWindowGroup backpack = xui.FindWindowGroupByName("backpack");
        switch (_words[0]) {
            case "put":
                // The slot's stack is replaced outright, so whatever slot 2 held before "put 2
                // wood 5" is lost.
                xui.PlayerInventory.Backpack.SetSlot(Slot(_words).SlotNumber, Stack(_words, 2), true);
                break;
            case "lock":
                // The slot is hovered and X is held for exactly one frame, then both are released,
                // so the frame that Show runs next sees neither.
                XUiC_ItemStack slot = Slot(_words);
                slot.isOver = true;
                Input.heldKeys.Add(KeyCode.X);
                xui.Update(0.1f);
                Input.heldKeys.Remove(KeyCode.X);
                slot.isOver = false;
                break;
            case "sort":
                backpack.GetChildById("btnSort").Press(0);
                break;
            case "loot":
                // Loot clears the vehicle and vehicle clears the loot container, so only one of
                // the two is set at a time.
                xui.vehicle = null;
                xui.lootContainer = Fill(new TileEntityLootContainer(4), _words);
                // The container must be assigned before opening, because the looting group's
                // OnOpen copies xui.lootContainer into its LootContainer controller.
                xui.playerUI.windowManager.Open("looting");
                break;
            case "vehicle":
                xui.playerUI.windowManager.Close("looting");
                xui.lootContainer = null;
                xui.vehicle = new EntityVehicle { bag = Fill(new Bag(4), _words) };
                break;
            case "dump":
                // btnDump and btnDumpMatching are not in XUi's own window markup, so they exist
                // only when a loaded mod adds them.
                backpack.GetChildById("btnDump").Press(0);
                break;
            case "match":
                backpack.GetChildById("btnDumpMatching").Press(0);
                break;
            case "save":
                // This writes the live backpack array: the version, the slot count, then each
                // slot's item Id and count.
                new PlayerDataFile { bag = xui.PlayerInventory.GetBackpackItemStacks() }.Save(_saveFile);
                Console.WriteLine("saved " + _saveFile);
                break;
            default:
                throw new ArgumentException("unknown command: " + _words[0]);
        }
    }

    private static XUiC_ItemStack Slot(string[] _words) {
        // The grid's children are its slot controllers, one per backpack slot in slot order. With
        // 8 slots, "lock 8" fails and the message asks for 0 to 7.
        XUiController[] slots = xui.FindWindowGroupByName("backpack").GetChildByType<XUiC_ItemStackGrid>().Children.ToArray();
        if (_words.Length < 2 || !int.TryParse(_words[1], out int index) || index < 0 || index >= slots.Length) {
            throw new ArgumentException("no such slot: give a slot from 0 to " + (slots.Length - 1));
        }
        return (XUiC_ItemStack)slots[index];
    }

    // The stack named by the item and count at _at.
    private static ItemStack Stack(string[] _words, int _at) {
        // A missing word and an unknown name both give null, so both produce the same message.
        ItemClass itemClass = _words.Length > _at ? ItemClass.GetItemClass(_words[_at]) : null;
        if (itemClass == null) throw new ArgumentException("unknown item: give wood, stone or pickaxe");
        // The count must be from 1 to the item's stack number. Wood may go up to 10, but "put 0
        // pickaxe 2" fails because a pickaxe stacks to 1.
        if (_words.Length <= _at + 1 || !int.TryParse(_words[_at + 1], out int count) || count < 1 || count > itemClass.Stacknumber.Value) {
            throw new ArgumentException("no such count: give 1 to " + itemClass.Stacknumber.Value);
        }
        return new ItemStack(new ItemValue(itemClass.Id), count);
    }

    private static T Fill<T>(T _bag, string[] _words) where T : Bag {
        // Words are read in item-count pairs, so "loot wood 5 stone 3" fills wood 5, stone 3, -,
        // -. A fifth pair finds no empty slot, and a pair missing its count fails in Stack; either
        // way the caller never stores the bag.
        for (int at = 1; at < _words.Length; at += 2) {
            if (!_bag.AddItem(Stack(_words, at))) throw new ArgumentException("the container holds only " + _bag.GetSlots().Length + " stacks");
        }
        return _bag;
    }

    // Runs one frame, then prints the backpack and the open container.
    private static void Show() {
        // One frame runs first, so each printed border color matches the slot's current hover.
        xui.Update(0.1f);
        foreach (XUiC_ItemStack slot in xui.FindWindowGroupByName("backpack").GetChildByType<XUiC_ItemStackGrid>().Children) {
            Console.WriteLine("  " + slot.SlotNumber + ": " + slot.ItemStack + "  border " + slot.selectionBorderColor);
        }
        if (xui.lootContainer != null) Console.WriteLine("  loot container: " + string.Join(", ", xui.lootContainer.GetSlots().Select(s => s.ToString())));
        if (xui.vehicle != null) Console.WriteLine("  vehicle storage: " + string.Join(", ", xui.vehicle.bag.GetSlots().Select(s => s.ToString())));
    }
}
