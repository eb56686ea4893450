/*
 * Persists the dump-lock flags as a JSON list of booleans in SaveData/StashBackpack.txt under the
 * mod's folder, whose path is looked up once and cached. It also holds shared state: BagSize, the
 * count of false entries an empty list is padded to, and the tick after which the X key may toggle
 * again.
 */
using System;
using System.Collections.Generic;
using SimpleJson2;
using System.IO;

public static class StashBackpackCore {
    private static string _fullPath = "";
    private static string _filename = "StashBackpack.txt";
    public static ulong StashBackpackXMarkedTime = 0;
    public static int BagSize = 0;

    public static void SaveStashBackpack(List<bool> bagLockedSlots) {
        // The caller's list is padded in place; while BagSize is still zero nothing is added and
        // an empty JSON array is written.
        if (bagLockedSlots.Count == 0) {
            for (int i = 0; i < BagSize; i++) {
                bagLockedSlots.Add(false);
            }
        }
        Directory.CreateDirectory(FullPath);
        using (StreamWriter sw = File.CreateText(FullPathAndFilename)) {
            sw.WriteLine(SimpleJson2.SimpleJson2.SerializeObject(bagLockedSlots));
        }
    }

    public static List<bool> LoadStashBackpack() {
        List<bool> bagLockedSlots = new List<bool>();
        if (File.Exists(FullPathAndFilename)) {
            try {
                string jsonString = File.ReadAllText(FullPathAndFilename);
                // A read or parse exception is logged and leaves the list empty, so it is padded
                // below.
                bagLockedSlots = SimpleJson2.SimpleJson2.DeserializeObject<List<bool>>(jsonString);
            } catch (Exception e) {
                Log.Out("Error reading LoadStashBackpack : " + e.ToString());
            }
        }

        if (bagLockedSlots.Count == 0) {
            for (int i = 0; i < BagSize; i++) {
                bagLockedSlots.Add(false);
            }
        }

        return bagLockedSlots;
    }

    private static string FullPath {
        get {
            if (string.IsNullOrEmpty(_fullPath)) {
                Mod modInstance = ModManager.GetMod("ElsaTo", true);
                _fullPath = modInstance.Path + "/SaveData/";
            }
            return _fullPath;
        }
    }

    private static string FullPathAndFilename {
        get {
            return FullPath + _filename;
        }
    }
}
