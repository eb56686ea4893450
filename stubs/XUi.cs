// Stand-in for the game's XUi: controllers, windows and window groups built from the game's own
// windows and each loaded mod's Config/XUi/windows.xml, the player's inventory and loot windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);

public class XUiController {
    public XUi xui;
    public string id;
    public XUiController Parent;
    public List<XUiController> Children = new List<XUiController>();
    public Dictionary<string, string> CustomAttributes = new Dictionary<string, string>();
    public bool IsDirty;
    public event XUiEvent_OnPressEventHandler OnPress;

    public XUiWindowGroup WindowGroup {
        get { return this as XUiWindowGroup ?? Parent?.WindowGroup; }
    }

    public void AddChild(XUiController _child) {
        _child.xui = xui;
        _child.Parent = this;
        Children.Add(_child);
    }

    public XUiController GetChildById(string _id) {
        foreach (XUiController child in Children) {
            XUiController found = child.id == _id ? child : child.GetChildById(_id);
            if (found != null) return found;
        }
        return null;
    }

    public T GetChildByType<T>() where T : XUiController {
        foreach (XUiController child in Children) {
            T found = child as T ?? child.GetChildByType<T>();
            if (found != null) return found;
        }
        return null;
    }

    public virtual void Init() {
        foreach (XUiController child in Children) child.Init();
    }

    public virtual void OnOpen() {
        foreach (XUiController child in Children) child.OnOpen();
    }

    public virtual void Update(float _dt) {
        foreach (XUiController child in Children) child.Update(_dt);
    }

    // The host part presses this button.
    public void Press(int _mouseButton) {
        OnPress?.Invoke(this, _mouseButton);
    }
}

public class XUiWindowGroup : XUiController {
    public bool isShowing;
}

public class XUiView {
    public XUiController Controller;
}

public class XUiV_Window : XUiView {
}

public class XUiC_BackpackWindow : XUiController {
    public override void Init() {
        base.Init();
        GetChildById("btnSort").OnPress += (_sender, _mouseButton) => BtnSort_OnPress(_mouseButton);
    }

    // The game's own sort, which the mod replaces.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BtnSort_OnPress(int _mouseButton) {
    }
}

public class XUiC_ItemStackGrid : XUiController {
    private XUiController[] itemControllers;

    // One slot per backpack slot.
    public override void Init() {
        itemControllers = new XUiController[xui.PlayerInventory.Backpack.GetSlots().Length];
        for (int i = 0; i < itemControllers.Length; i++) {
            AddChild(itemControllers[i] = new XUiC_ItemStack { SlotNumber = i });
        }
        base.Init();
    }

    public ItemStack[] GetSlots() {
        return itemControllers.Select(c => ((XUiC_ItemStack)c).ItemStack).ToArray();
    }

    public void AssembleLockSingleStack(ItemStack _stack) {
        foreach (XUiC_ItemStack slot in itemControllers) {
            if (slot.ItemStack == _stack) slot.IsLocked = true;
        }
    }
}

public class XUiC_ItemStack : XUiController {
    // Hover, drag and lock are set by the host part.
    public bool isDragAndDrop;
    public bool isOver;
    public bool IsLocked;
    public Color32 selectionBorderColor;
    public int SlotNumber;

    public ItemStack ItemStack {
        get { return xui.PlayerInventory.Backpack.GetSlots()[SlotNumber]; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update(float _dt) {
        updateBorderColor();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void updateBorderColor() {
        selectionBorderColor = isOver ? new Color32(250, 255, 163, 255) : new Color32(96, 96, 96, 255);
    }
}

public class XUiC_LootContainer : XUiController {
    private TileEntityLootContainer localTileEntity;

    public override void OnOpen() {
        localTileEntity = xui.lootContainer;
        base.OnOpen();
    }
}

public class XUiM_AssembleItem {
    public XUiC_ItemStack CurrentItemStackController;
}

public class XUiM_PlayerInventory {
    private Bag backpack;

    public XUiM_PlayerInventory(Bag _backpack) {
        backpack = _backpack;
    }

    public Bag Backpack {
        get { return backpack; }
    }

    public ItemStack[] GetBackpackItemStacks() {
        return backpack.GetSlots();
    }
}

public static class XUiM_LootContainer {
    // Tops up the open container's stacks of that item, then puts the rest into an empty slot;
    // true only when it placed a remainder.
    public static bool AddItem(ItemStack _itemStack, XUi _xui) {
        if (_xui.lootContainer == null) return false;
        _xui.lootContainer.TryStackItem(0, _itemStack);
        return _itemStack.count > 0 && _xui.lootContainer.AddItem(_itemStack);
    }
}

public class GUIWindowManager {
    private XUi xui;

    public GUIWindowManager(XUi _xui) {
        xui = _xui;
    }

    public void Open(string _windowGroup) {
        XUiWindowGroup group = xui.FindWindowGroupByName(_windowGroup);
        group.isShowing = true;
        group.OnOpen();
    }

    public void Close(string _windowGroup) {
        xui.FindWindowGroupByName(_windowGroup).isShowing = false;
    }

    public bool IsWindowOpen(string _windowGroup) {
        return xui.FindWindowGroupByName(_windowGroup)?.isShowing == true;
    }
}

public class LocalPlayerUI {
    public GUIWindowManager windowManager;
}

public class XUi {
    // The game's own windows, each in the window group that its group attribute names.
    private const string gameWindows = "<windows>" +
        "<window name='windowBackpack' group='backpack' controller='BackpackWindow'><grid name='queue' controller='ItemStackGrid'/><button name='btnSort'/></window>" +
        "<window name='windowLooting' group='looting'><grid name='queue' controller='LootContainer'/></window></windows>";
    public LocalPlayerUI playerUI = new LocalPlayerUI();
    public XUiM_PlayerInventory PlayerInventory;
    public XUiM_AssembleItem AssembleItem = new XUiM_AssembleItem();
    public EntityVehicle vehicle;
    public TileEntityLootContainer lootContainer;
    private List<XUiWindowGroup> windowGroups = new List<XUiWindowGroup>();
    private Dictionary<string, XUiV_Window> windows = new Dictionary<string, XUiV_Window>();

    // Builds the player's UI over a backpack of _backpackSize slots, with the loaded mods' window
    // changes, and calls Init on every window's controllers.
    public XUi(int _backpackSize) {
        PlayerInventory = new XUiM_PlayerInventory(new Bag(_backpackSize));
        playerUI.windowManager = new GUIWindowManager(this);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(gameWindows);
        foreach (Mod mod in ModManager.mods) {
            string config = Path.Combine(mod.Path, "Config/XUi/windows.xml");
            if (File.Exists(config)) ApplyConfig(doc, config);
        }
        foreach (XmlElement element in doc.SelectNodes("/windows/window")) {
            XUiWindowGroup group = new XUiWindowGroup { id = element.GetAttribute("group"), xui = this };
            windowGroups.Add(group);
            windows[element.GetAttribute("name")] = new XUiV_Window { Controller = CreateController(element, group) };
            group.Init();
        }
    }

    // A mod's <set xpath> replaces a value, its <append xpath> adds its children.
    private static void ApplyConfig(XmlDocument _doc, string _path) {
        XmlDocument config = new XmlDocument();
        config.Load(_path);
        foreach (XmlElement change in config.DocumentElement.SelectNodes("*")) {
            foreach (XmlNode node in _doc.SelectNodes(change.GetAttribute("xpath")).Cast<XmlNode>().ToList()) {
                if (change.Name == "set") node.InnerText = change.InnerText;
                else if (change.Name == "append") {
                    foreach (XmlNode child in change.SelectNodes("*")) node.AppendChild(_doc.ImportNode(child, true));
                }
            }
        }
    }

    // A controller attribute names the class XUiC_<name>, in the game or a loaded mod.
    private XUiController CreateController(XmlElement _element, XUiController _parent) {
        string name = _element.GetAttribute("controller");
        Type type = name == "" ? typeof(XUiController) : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("XUiC_" + name)).First(t => t != null);
        XUiController controller = (XUiController)Activator.CreateInstance(type);
        controller.id = _element.GetAttribute("name");
        _parent.AddChild(controller);
        foreach (XmlElement child in _element.SelectNodes("*")) CreateController(child, controller);
        return controller;
    }

    public XUiWindowGroup FindWindowGroupByName(string _name) {
        return windowGroups.Find(g => g.id == _name);
    }

    public XUiV_Window GetWindow(string _name) {
        windows.TryGetValue(_name, out XUiV_Window window);
        return window;
    }

    // One frame for every showing window group.
    public void Update(float _dt) {
        foreach (XUiWindowGroup group in windowGroups) {
            if (group.isShowing) group.Update(_dt);
        }
    }
}
