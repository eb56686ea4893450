/*
 * At mod load, turns off stack traces on plain log and warning messages, then applies every
 * Harmony patch class in this assembly.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

public class ElsaTo_Init : IModApi {
    public void InitMod(Mod _modInstance) {
        Log.Out(" Loading Patch: " + GetType().ToString());
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
        Harmony harmony = new Harmony(GetType().ToString());
        harmony.PatchAll(Assembly.GetExecutingAssembly());
    }

}
