// Stand-in for the game's mod loader, items, bags, player data and world that ElsaTo calls; the
// game itself is not here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

public static class Log {
    public static void Out(string _s) {
        Console.WriteLine(_s);
    }
}

public interface IModApi {
    void InitMod(Mod _modInstance);
}

public class Mod {
    public string Name;
    public string Path;
}

public static class ModManager {
    public static List<Mod> mods = new List<Mod>();

    // Loads each folder's mod: reads the name from ModInfo.xml, loads its DLLs and calls InitMod on
    // every IModApi class. A mod that is loaded already is skipped.
    public static void LoadMods(string _modsFolder) {
        foreach (string folder in Directory.GetDirectories(_modsFolder)) {
            string modInfo = Path.Combine(folder, "ModInfo.xml");
            if (!File.Exists(modInfo)) continue;
            XmlDocument doc = new XmlDocument();
            doc.Load(modInfo);
            Mod mod = new Mod { Name = doc.SelectSingleNode("/xml/Name/@value").Value, Path = folder };
            if (GetMod(mod.Name, true) != null) continue;
            mods.Add(mod);
            foreach (string dll in Directory.GetFiles(folder, "*.dll")) {
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => typeof(IModApi).IsAssignableFrom(t))) {
                    ((IModApi)Activator.CreateInstance(type)).InitMod(mod);
                }
            }
        }
    }

    public static Mod GetMod(string _modName, bool _onlyLoaded) {
        return mods.Find(m => m.Name == _modName);
    }
}

public class PooledBinaryReader : BinaryReader {
    public PooledBinaryReader(Stream _stream) : base(_stream) { }
}

public class PooledBinaryWriter : BinaryWriter {
    public PooledBinaryWriter(Stream _stream) : base(_stream) { }
}

// The player's saved data: here only the backpack, each slot's item type and count.
public class PlayerDataFile {
    public const uint Version = 1;
    public ItemStack[] bag = new ItemStack[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Write(PooledBinaryWriter _bw) {
        _bw.Write(bag.Length);
        foreach (ItemStack stack in bag) {
            _bw.Write(stack.itemValue.type);
            _bw.Write(stack.count);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Read(PooledBinaryReader _br, uint _version) {
        bag = new ItemStack[_br.ReadInt32()];
        for (int i = 0; i < bag.Length; i++) {
            bag[i] = new ItemStack(new ItemValue(_br.ReadInt32()), _br.ReadInt32());
        }
    }

    public void Save(string _path) {
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        using (PooledBinaryWriter bw = new PooledBinaryWriter(File.Create(_path))) {
            bw.Write(Version);
            Write(bw);
        }
    }

    public void Load(string _path) {
        using (PooledBinaryReader br = new PooledBinaryReader(File.OpenRead(_path))) {
            Read(br, br.ReadUInt32());
        }
    }
}

public class DataItem<T> {
    public T Value;

    public DataItem(T _value) {
        Value = _value;
    }
}

public class ItemClass {
    // Every item class by its Id; Id 0 is no item.
    public static List<ItemClass> list = new List<ItemClass> { null };
    public int Id;
    public string Name;
    public DataItem<int> Stacknumber;
    public bool HasQuality;

    public ItemClass(string _name, int _stacknumber, bool _hasQuality) {
        Id = list.Count;
        Name = _name;
        Stacknumber = new DataItem<int>(_stacknumber);
        HasQuality = _hasQuality;
        list.Add(this);
    }

    public static ItemClass GetItemClass(string _name) {
        return list.Find(c => c != null && c.Name == _name);
    }
}

public class ItemValue {
    public int type;

    public ItemValue(int _type) {
        type = _type;
    }

    public ItemClass ItemClass {
        get { return type > 0 && type < ItemClass.list.Count ? ItemClass.list[type] : null; }
    }
}

public class ItemStack {
    public static ItemStack Empty = new ItemStack(new ItemValue(0), 0);
    public ItemValue itemValue;
    public int count;

    public ItemStack(ItemValue _itemValue, int _count) {
        itemValue = _itemValue;
        count = _count;
    }

    public ItemStack Clone() {
        return new ItemStack(new ItemValue(itemValue.type), count);
    }

    public bool IsEmpty() {
        return itemValue.type == 0 || count < 1;
    }

    public override string ToString() {
        return IsEmpty() ? "-" : itemValue.ItemClass.Name + " " + count;
    }
}

public class Bag {
    private ItemStack[] slots;

    public Bag(int _size) {
        slots = Enumerable.Range(0, _size).Select(i => ItemStack.Empty.Clone()).ToArray();
    }

    public ItemStack[] GetSlots() {
        return slots;
    }

    public void SetSlots(ItemStack[] _slots) {
        slots = _slots;
    }

    public void SetSlot(int _idx, ItemStack _stack, bool _notifyListeners) {
        slots[_idx] = _stack;
    }

    // Tops up the stacks of that item from _startIndex on, lowering the stack's count.
    public bool TryStackItem(int _startIndex, ItemStack _stack) {
        for (int i = _startIndex; i < slots.Length && _stack.count > 0; i++) {
            if (slots[i].IsEmpty() || slots[i].itemValue.type != _stack.itemValue.type) continue;
            int moved = Utils.FastMin(_stack.count, _stack.itemValue.ItemClass.Stacknumber.Value - slots[i].count);
            slots[i].count += moved;
            _stack.count -= moved;
        }
        return _stack.count == 0;
    }

    // Puts the stack into the first empty slot; false when there is none.
    public bool AddItem(ItemStack _stack) {
        int i = Array.FindIndex(slots, s => s.IsEmpty());
        if (i < 0) return false;
        slots[i] = _stack.Clone();
        return true;
    }
}

public static class StackSortUtil {
    // Non-empty stacks first, by item type and then largest count first, then the empty ones; the
    // first _ignoreSlots stay where they are.
    public static ItemStack[] SortStacks(ItemStack[] _stacks, int _ignoreSlots) {
        IEnumerable<ItemStack> sorted = _stacks.Skip(_ignoreSlots).OrderBy(s => s.IsEmpty()).ThenBy(s => s.itemValue.type).ThenByDescending(s => s.count);
        return _stacks.Take(_ignoreSlots).Concat(sorted).ToArray();
    }
}

public static class Utils {
    public static int FastMin(int _a, int _b) {
        return _a < _b ? _a : _b;
    }
}

public class GameTimer {
    public static GameTimer Instance = new GameTimer();
    // Moved on by the host part.
    public ulong ticks;
}

public class EntityVehicle {
    // The vehicle's storage; null when it has none.
    public Bag bag;

    public Vehicle GetVehicle() {
        return new Vehicle(this);
    }
}

public class Vehicle {
    private EntityVehicle entity;

    public Vehicle(EntityVehicle _entity) {
        entity = _entity;
    }

    public bool HasStorage() {
        return entity.bag != null;
    }
}

public class TileEntityLootContainer : Bag {
    public TileEntityLootContainer(int _size) : base(_size) { }

    public bool HasItem(ItemValue _itemValue) {
        return GetSlots().Any(s => !s.IsEmpty() && s.itemValue.type == _itemValue.type);
    }
}
