/*
 * Treats string dictionaries as boolean stores: GetBool returns false for a missing key or text
 * that bool.TryParse rejects, and SetBool stores "True" or "False", adding the key when absent.
 */
using System.Collections.Generic;

public static class StashBackpackExtensionMethods {
    public static bool GetBool(this Dictionary<string, string> dictionary, string key) {
        if (dictionary.ContainsKey(key)) {
            bool value = false;
            bool.TryParse(dictionary[key], out value);
            return value;
        }
        else return false;
    }

    public static void SetBool(this Dictionary<string, string> dictionary, string key, bool value) {
        if (!dictionary.ContainsKey(key)) dictionary.Add(key, value.ToString());
        else dictionary[key] = value.ToString();
    }
}
