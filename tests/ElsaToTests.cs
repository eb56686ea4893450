// ElsaTo's features through the mod as the game loads it: the stand-in's mod loader loads the built mod
// folder once, and each test builds the player's UI over a backpack of six slots and opens it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ElsaToTests {
    /// <summary>
    /// The built mod's own folder. Its parent is passed to LoadMods, and the mod's
    /// SaveData/StashBackpack.txt is inside it.
    /// </summary>
    private static readonly string modFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mods/ElsaTo");
    /// <summary>
    /// These are static, so each item class is made once per run. Wood and stone stack to 10, the
    /// pickaxe to 1.
    /// </summary>
    private static readonly ItemClass wood = new ItemClass("wood", 10, false);
    private static readonly ItemClass stone = new ItemClass("stone", 10, false);
    private static readonly ItemClass pickaxe = new ItemClass("pickaxe", 1, true);
    private XUi xui;

    static ElsaToTests() {
        // The static constructor runs once, so every test shares one loaded ElsaTo assembly and
        // its static fields.
        ModManager.LoadMods(Path.GetDirectoryName(modFolder));
    }

    public ElsaToTests() {
        // The mod's static fields outlive each test, so they are reset by reflection here. The
        // six-tick step matches PressX's, letting any cooldown from the previous test pass.
        SetModField("XUiC_ElsaTo", "BagLockedSlots", new List<bool>());
        SetModField("StashBackpackCore", "BagSize", 0);
        GameTimer.Instance.ticks += 6;
        Open();
    }

    [Fact]
    public void LoadingMakesElsaToTheBackpackControllerWithItsButtons() {
        XUiController window = Window;
        Assert.Equal("XUiC_ElsaTo", window.GetType().Name);
        Assert.NotNull(window.GetChildById("btnDump"));
        Assert.NotNull(window.GetChildById("btnDumpMatching"));
        // The list has six entries, one per slot of the backpack that Open builds.
        Assert.Equal(6, BagLockedSlots.Count);
    }

    [Fact]
    public void XTogglesTheLockAndGreenBorderOncePerCooldown() {
        Put(1, wood, 5);
        // X is held for two frames one tick apart, yet slot 1 locks only once.
        PressX(1, 2);
        Assert.True(Locked(1));
        Assert.Equal(new[] { false, true, false, false, false, false }, BagLockedSlots);
        // Colors are compared as Color32.ToString's "r,g,b,a" text. Slot 0 keeps the color that
        // updateBorderColor gives when not hovered.
        Assert.Equal("90,219,83,200", Slot(1).selectionBorderColor.ToString());
        Assert.Equal("96,96,96,255", Slot(0).selectionBorderColor.ToString());

        PressX(1);
        Assert.False(BagLockedSlots[1]);
        Assert.Equal("96,96,96,255", Slot(1).selectionBorderColor.ToString());
    }

    [Fact]
    public void XLeavesAHiddenDraggedOrLockedSlotAlone() {
        // Each of these cases must leave the lock off: a dragged slot, a slot with the game's
        // IsLocked set, and a hovered slot in a closed backpack. The last one is updated directly
        // because XUi.Update skips closed groups.
        Slot(0).isDragAndDrop = true;
        Slot(1).IsLocked = true;
        PressX(0);
        PressX(1);
        xui.playerUI.windowManager.Close("backpack");
        Slot(2).isOver = true;
        Input.heldKeys.Add(KeyCode.X);
        Slot(2).Update(0.1f);
        Input.heldKeys.Remove(KeyCode.X);
        Assert.DoesNotContain(true, BagLockedSlots);
    }

    [Fact]
    public void SortKeepsLockedStacksAndMergesTheOthersIntoTheFreeSlots() {
        Put(0, wood, 4);
        Put(1, pickaxe, 1);
        Put(2, stone, 3);
        Put(3, wood, 8);
        // Slots 2 (stone 3) and 4 (empty) become locked and keep their places. The free slots 0,
        // 1, 3 and 5 take the rest: 4 + 8 + 10 = 22 wood merges into 10, 10 and 2, followed by the
        // pickaxe.
        PressX(2);
        PressX(4);
        Put(5, wood, 10);
        xui.AssembleItem.CurrentItemStackController = Slot(3);
        Window.GetChildById("btnSort").Press(0);
        Assert.Equal("wood 10, wood 10, stone 3, wood 2, -, pickaxe 1", Contents(xui.PlayerInventory.Backpack));
        Assert.True(Slot(1).IsLocked);
    }

    [Fact]
    public void DumpMovesUnlockedStacksIntoTheLootContainerAsFarAsTheyFit() {
        Put(0, stone, 4);
        Put(1, wood, 3);
        Put(3, wood, 8);
        Put(4, pickaxe, 1);
        PressX(1);
        OpenLoot(wood, 5);
        Window.GetChildById("btnDump").Press(0);
        // The locked wood 3 stays in slot 1. The wood 8 tops the container's wood 5 up to 10 and
        // keeps 3, the stone 4 takes the empty slot, and the pickaxe finds no room.
        Assert.Equal("-, wood 3, -, wood 3, pickaxe 1, -", Contents(xui.PlayerInventory.Backpack));
        Assert.Equal("wood 10, stone 4", Contents(xui.lootContainer));
    }

    [Fact]
    public void DumpMatchingMovesOnlyTheItemsTheLootContainerHolds() {
        Put(0, stone, 4);
        Put(1, wood, 3);
        OpenLoot(stone, 1);
        Window.GetChildById("btnDumpMatching").Press(0);
        // Only stone, which the container already holds, moves: 1 + 4 = 5. The wood stays.
        Assert.Equal("-, wood 3, -, -, -, -", Contents(xui.PlayerInventory.Backpack));
        Assert.Equal("stone 5, -", Contents(xui.lootContainer));
    }

    [Fact]
    public void DumpAndDumpMatchingFillTheVehicleStorage() {
        Put(0, wood, 3);
        Put(1, pickaxe, 1);
        // A fresh UI has no loot container, so both buttons fill the vehicle's three-slot storage.
        xui.vehicle = new EntityVehicle { bag = new Bag(3) };
        xui.vehicle.bag.AddItem(new ItemStack(new ItemValue(wood.Id), 2));
        Window.GetChildById("btnDumpMatching").Press(0);
        Assert.Equal("wood 5, -, -", Contents(xui.vehicle.bag));
        Window.GetChildById("btnDump").Press(0);
        // The matching dump moves only wood (2 + 3 = 5); the plain dump then puts the pickaxe in
        // the next empty slot.
        Assert.Equal("wood 5, pickaxe 1, -", Contents(xui.vehicle.bag));
        Assert.True(xui.PlayerInventory.GetBackpackItemStacks().All(s => s.IsEmpty()));
    }

    [Fact]
    public void SavedLocksComeBackOnTheFirstOpenAfterReading() {
        PressX(1);
        PressX(4);
        string playerData = SavePlayerData();
        Assert.Equal("[false,true,false,false,true,false]", File.ReadAllText(Path.Combine(modFolder, "SaveData/StashBackpack.txt")).Trim());
        // With the list emptied, the locks can only come back from the file, by loading the player
        // data and opening again.
        SetModField("XUiC_ElsaTo", "BagLockedSlots", new List<bool>());
        new PlayerDataFile().Load(playerData);
        Open();
        Assert.True(Locked(1));
        Assert.True(Locked(4));
        Assert.Equal("90,219,83,200", Slot(4).selectionBorderColor.ToString());

        // Locks saved from a smaller backpack, read after the first open has sized the list.
        File.WriteAllText(Path.Combine(modFolder, "SaveData/StashBackpack.txt"), "[false,true]");
        new PlayerDataFile().Load(playerData);
        Open();
        // Pressing X on slot 5 must pad the read list to six entries and keep slot 1's lock.
        PressX(5);
        Assert.Equal(new[] { false, true, false, false, false, true }, BagLockedSlots);
    }

    [Theory]
    [InlineData("[true,true,true,true,true,true,true,true]", "True,True,True,True,True,True")]
    [InlineData("[false,true]", "False,True,False,False,False,False")]
    [InlineData("not json", "False,False,False,False,False,False")]
    public void TheFirstOpenFitsTheReadLocksToTheGrid(string _saved, string _locks) {
        string playerData = SavePlayerData();
        File.WriteAllText(Path.Combine(modFolder, "SaveData/StashBackpack.txt"), _saved);
        new PlayerDataFile().Load(playerData);
        SetModField("StashBackpackCore", "BagSize", 0);
        Open();
        Assert.Equal(_locks, string.Join(",", BagLockedSlots));
        // The mod's list and every slot's IsDumpLocked attribute must agree.
        Assert.Equal(_locks, string.Join(",", Enumerable.Range(0, 6).Select(i => Locked(i))));
    }

    private XUiController Window {
        get { return xui.GetWindow("windowBackpack").Controller; }
    }

    private static List<bool> BagLockedSlots {
        get { return (List<bool>)ModType("XUiC_ElsaTo").GetField("BagLockedSlots").GetValue(null); }
    }

    private static Type ModType(string _name) {
        // Single throws unless exactly one loaded assembly is named ElsaTo.
        return AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "ElsaTo").GetType(_name);
    }

    private static void SetModField(string _type, string _field, object _value) {
        ModType(_type).GetField(_field).SetValue(null, _value);
    }

    private void Open() {
        // A fresh six-slot UI is built each time, so stacks and hover flags never carry over. The
        // one frame that follows sets every border.
        xui = new XUi(6);
        xui.playerUI.windowManager.Open("backpack");
        xui.Update(0.1f);
    }

    private XUiC_ItemStack Slot(int _index) {
        return (XUiC_ItemStack)Window.GetChildByType<XUiC_ItemStackGrid>().Children[_index];
    }

    private bool Locked(int _slot) {
        // A slot without the attribute reads as unlocked.
        Slot(_slot).CustomAttributes.TryGetValue("IsDumpLocked", out string value);
        return value == "True";
    }

    private void Put(int _slot, ItemClass _itemClass, int _count) {
        xui.PlayerInventory.Backpack.SetSlot(_slot, new ItemStack(new ItemValue(_itemClass.Id), _count), true);
    }

    // Hovers the slot and holds X for that many frames, then leaves it and lets the cooldown pass.
    private void PressX(int _slot, int _frames = 1) {
        Slot(_slot).isOver = true;
        Input.heldKeys.Add(KeyCode.X);
        // The timer moves one tick per held frame, so _frames = 2 holds X across two ticks.
        for (int i = 0; i < _frames; i++, GameTimer.Instance.ticks++) xui.Update(0.1f);
        Input.heldKeys.Remove(KeyCode.X);
        Slot(_slot).isOver = false;
        GameTimer.Instance.ticks += 6;
        // This frame runs with X released and the slot unhovered, so later checks do not see the
        // hover border.
        xui.Update(0.1f);
    }

    // A loot container of two slots holding that stack, opened in the looting window.
    private void OpenLoot(ItemClass _itemClass, int _count) {
        xui.lootContainer = new TileEntityLootContainer(2);
        xui.lootContainer.AddItem(new ItemStack(new ItemValue(_itemClass.Id), _count));
        xui.playerUI.windowManager.Open("looting");
    }

    private string SavePlayerData() {
        // This is the same Saves/Player.dat under the output folder that the example program uses.
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves/Player.dat");
        new PlayerDataFile { bag = xui.PlayerInventory.GetBackpackItemStacks() }.Save(path);
        return path;
    }

    private static string Contents(Bag _bag) {
        return string.Join(", ", _bag.GetSlots().Select(s => s.ToString()));
    }
}
