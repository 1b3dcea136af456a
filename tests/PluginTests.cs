/*
 * Checks that loading patches the expected game methods, applies the edited settings file, and
 * survives a patch whose target method does not exist.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using PerfectRandom.Sulfur.Core.World;
using SulfurMods.Common;
using SulfurMods.LootTiers;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadingPatchesTheFiveGameMethodsAndReadsTheEditedSettingsFile()
    {
        string[] lines = File.ReadAllLines(Host.SettingsFile);
        Assert.Equal(new[] { "Container.OnInteract", "GridSlotVisual.UpdateColor", "ItemDescription.Setup", "PaperdollSlot.UpdateColor", "Pickup.SetupAndSpawn" },
            Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(20, lines.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
        Assert.Equal(2.5f, Plugin.HaloLightRange.Value);
        Assert.Contains("LightRange = 2.5", lines);
    }

    [Fact]
    public void APatchOfAMissingMethodLogsAndReturnsFalseAndTheOthersStay()
    {
        // Makes sure the plug-in has patched first, even when this test runs first.
        Host.Load();
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try { Assert.False(ModPlugin.Patch(typeof(HaloPatches), typeof(Pickup), "Vanish", postfix: "SetupAndSpawn_Postfix")); }
        finally { Console.SetOut(console); }
        Assert.Contains("[patch FAILED] Pickup.Vanish", log.ToString());
        // The failed patch adds nothing, and the five earlier patches stay in place.
        Assert.Equal(5, Harmony.GetAllPatchedMethods().Count());
    }
}
