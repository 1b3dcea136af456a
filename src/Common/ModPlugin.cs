/*
 * Gives every plugin in the mod one shared logger and Harmony instance, a once-per-key warning and
 * info log, and a Patch helper that looks up a target method by name and either patches it or logs
 * and returns false. A subclass must call Init from its own startup before using anything else
 * here, because Log and Harmony stay null until then and every other member relies on them.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SulfurMods.Common
{
    /// <summary>Shared BepInEx entry point helpers: logging, Harmony, and "patch what exists" safety.</summary>
    public abstract class ModPlugin : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static Harmony Harmony;

        /// <summary>
        /// Stores the plugin's logger and a Harmony instance keyed by guid in static fields, so a
        /// second call replaces both for every user of this class.
        /// </summary>
        protected void Init(string guid)
        {
            Log = Logger;
            Harmony = new Harmony(guid);
        }

        internal static void WarnOnce(string what, Exception e)
        {
            if (warned.Add(what)) Log.LogWarning(what + ": " + e);
        }

        /// <summary>Logs an info message only once per key.</summary>
        internal static void InfoOnce(string key, string text)
        {
            if (warned.Add("i:" + key)) Log.LogInfo(text);
        }

        /// <summary>
        /// WarnOnce and InfoOnce share this set; the "i:" prefix keeps an info key from silencing a
        /// warning with the same text, and each key is logged at most once per process.
        /// </summary>
        private static readonly HashSet<string> warned = new HashSet<string>();

        /// <summary>Patches one method by name; passing null for a position skips that position.</summary>
        internal static bool Patch(Type host, Type type, string method, Type[] args = null,
            string prefix = null, string postfix = null, string finalizer = null, int priority = -1)
        {
            // Resolves a patch method on host by name; a priority below zero leaves Harmony's
            // default ordering in place.
            HarmonyMethod PatchMethod(string name)
            {
                if (name == null) return null;
                HarmonyMethod p = new HarmonyMethod(AccessTools.Method(host, name));
                if (priority >= 0) p.priority = priority;
                return p;
            }

            string target = (type != null ? type.Name : "?") + "." + method;
            try
            {
                // A missing type or method is turned into an exception, so it ends in the same
                // logged false return as a failure inside Harmony.Patch.
                if (type == null) throw new Exception("type not found");
                System.Reflection.MethodBase original = args == null
                    ? AccessTools.Method(type, method)
                    : AccessTools.Method(type, method, args);
                if (original == null) throw new Exception("method not found");
                Harmony.Patch(original, PatchMethod(prefix), PatchMethod(postfix), null, PatchMethod(finalizer));
                Log.LogInfo("[patch ok] " + target);
                return true;
            }
            catch (Exception e)
            {
                Log.LogWarning("[patch FAILED] " + target + ": " + e.Message + " (this part is disabled; the rest still works)");
                return false;
            }
        }
    }
}
