/*
 * Plays the loader's part once per test run: points BepInEx at a temporary folder whose settings
 * file was edited beforehand, starts the game's asset loading and creates the plug-in. Harmony,
 * the settings and the tier caches are process-wide, so the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using SulfurMods.LootTiers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Host
{
    private static int nextId = 1000;

    static Host()
    {
        Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "loottiers-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(SettingsFile, "[2. Ground glow]\nLightRange = 2.5\n");
        new GameObject("Game").AddComponent<AsyncAssetLoading>();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>Makes sure that the plug-in is loaded: the static constructor runs first.</summary>
    internal static void Load() { }

    internal static string SettingsFile => Path.Combine(Paths.ConfigPath, "local.sulfur.loottiers.cfg");

    /// <summary>Fills in an item (a plain one by default) and loads it into the game's database.</summary>
    internal static ItemDefinition Item(ItemQuality quality, int price, ItemDefinition def = null)
    {
        def ??= new ItemDefinition();
        def.id = nextId++;
        def.name = "Item" + def.id;
        def.LootType = ItemType.Weapon;
        def.itemQuality = quality;
        def.basePrice = price;
        StaticInstance<AsyncAssetLoading>.Instance.itemDatabase.GetRawList().Add(def);
        return def;
    }

    internal static T Part<T>(Component c) => c.gameObject.GetComponentsInChildren<T>(true).First();

    /// <summary>The colour a renderer shows for a property: its own block's, else its material's.</summary>
    internal static Color Shown(Renderer r, string property)
    {
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        int id = Shader.PropertyToID(property);
        return block.HasColor(id) ? block.GetColor(id) : r.sharedMaterial.GetColor(id);
    }

    internal static void Near(Color expected, Color actual)
    {
        Assert.Equal(expected.r, actual.r, 3);
        Assert.Equal(expected.g, actual.g, 3);
        Assert.Equal(expected.b, actual.b, 3);
        Assert.Equal(expected.a, actual.a, 3);
    }
}
