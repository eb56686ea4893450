// Stand-in for the Unity engine members that ElsaTo calls; the engine itself is not here.
using System.Collections.Generic;

namespace UnityEngine {
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum StackTraceLogType { None, ScriptOnly, Full }

    public enum KeyCode { X = 120 }

    public static class Application {
        public static Dictionary<LogType, StackTraceLogType> stackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

        public static void SetStackTraceLogType(LogType _logType, StackTraceLogType _stackTraceType) {
            stackTraceLogTypes[_logType] = _stackTraceType;
        }
    }

    public static class Input {
        // The keys that the host part holds down.
        public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode _key) {
            return heldKeys.Contains(_key);
        }
    }

    public struct Color32 {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public override string ToString() {
            return r + "," + g + "," + b + "," + a;
        }
    }
}
