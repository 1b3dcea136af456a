/*
 * Checks how Rarity turns quality, price and fitted items into a tier, and how a settings change
 * re-ranks at once. It also checks when tiers are cached: not before the item database loads, but
 * from then on, at which point the CSV report is written. Private static fields are read and set
 * through reflection.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using SulfurMods.Common;
using UnityEngine;
using Xunit;

public class RarityTests
{
    private static FieldInfo Field(string name) => typeof(Rarity).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void QualityIsKeptPriceLiftsOneStepAndFittedItemsAddThreeQuarters()
    {
        // The 4000 price lifts an Uncommon item one step only, to tier 2.
        Assert.Equal(2, Rarity.TierOf(Host.Item(ItemQuality.Uncommon, 4000)));
        // An Epic item stays at tier 3 even at a low price.
        Assert.Equal(3, Rarity.TierOf(Host.Item(ItemQuality.Epic, 100)));
        ItemDefinition gun = Host.Item(ItemQuality.Uncommon, 700), gem = Host.Item(ItemQuality.Common, 400);
        // 700 alone is Uncommon; with 75% of the 400 gem it is 1000, the Rare step.
        Assert.Equal(1, Rarity.TierOf(new InventoryItem { itemDefinition = gun }));
        Assert.Equal(2, Rarity.TierOf(new InventoryItem { itemDefinition = gun, attachments = { gem } }));
        Assert.Equal(2, Rarity.TierOf(new InventoryItem { itemDefinition = gun, enchantments = { new EnchantmentDefinition { ItemThatAppliedThis = gem } } }));
        Assert.Equal(2, Rarity.TierOf(gun, new InventoryData { attachmentIds = { new ItemId(gem.id) } }));
        Assert.Equal(2, Rarity.TierOf(gun, new InventoryData { enchantmentIds = { new ItemId(gem.id) } }));
        // Id 0 matches no item, so nothing is added.
        Assert.Equal(1, Rarity.TierOf(gun, new InventoryData { attachmentIds = { new ItemId(0) } }));
    }

    [Fact]
    public void ASettingsChangeReRanksAtOnceAndBadValuesFallBackToTheDefaults()
    {
        ItemDefinition item = Host.Item(ItemQuality.Common, 300);
        var ladder = (ConfigEntry<string>)Field("cfgLadder").GetValue(null);
        var blue = ((ConfigEntry<string>[])Field("cfgColors").GetValue(null))[2];
        Assert.Equal(1, Rarity.TierOf(item));
        try
        {
            ladder.Value = "500,1000,3500,7500";
            // With 300 below the new first step of 500, the item drops to tier 0.
            Assert.Equal(0, Rarity.TierOf(item));
            ladder.Value = "500,x,3500,7500";
            // One unreadable step rejects the whole ladder, which falls back to the default where
            // 300 passes 250.
            Assert.Equal(1, Rarity.TierOf(item));
            blue.Value = "#12345";
            // A colour value that is not six hex digits falls back to the built-in colour checked
            // here.
            Assert.Equal(new Color(0.24f, 0.55f, 1.00f), Rarity.ColorOf(2));
        }
        finally
        {
            ladder.Value = "250,1000,3500,7500";
            blue.Value = "#93D6FF";
        }
    }

    [Fact]
    public void NothingIsCachedBeforeTheDatabaseLoadsThenTheReportListsEachLiveItem()
    {
        Host.Load();
        // Clearing the private stats field drops any cached tiers.
        Field("stats").SetValue(null, null);
        var loading = new GameObject("Game").AddComponent<AsyncAssetLoading>();
        var knife = new ItemDefinition { name = "Knife", LootType = ItemType.Weapon, basePrice = 100 };
        Assert.Equal(0, Rarity.TierOf(knife));
        knife.basePrice = 300;
        // Before the database loads, the tier follows the current price (100 gives 0, 300 gives
        // 1).
        Assert.Equal(1, Rarity.TierOf(knife));

        loading.itemDatabase.GetRawList().AddRange(new[] { knife,
            new ItemDefinition { name = "Prototype", LootType = ItemType.Weapon, basePrice = 50, deprecated = true },
            new ItemDefinition { name = "Vest", LootType = ItemType.Armor, itemQuality = ItemQuality.Epic, basePrice = 100 } });
        Assert.Equal(1, Rarity.TierOf(knife));
        knife.basePrice = 100;
        // Once the items are loaded, the knife keeps its cached tier 1 even at price 100.
        Assert.Equal(1, Rarity.TierOf(knife));
        // The deprecated Prototype is left out of the report, and Armor comes before Weapon.
        Assert.Equal(new[] { "category,tier,price,game_quality,item", "Armor,Epic,100,Epic,Vest", "Weapon,Uncommon,300,Common,Knife" },
            File.ReadAllLines(Path.Combine(Paths.BepInExRootPath, "SulfurQoL_rarity.csv")));
    }
}
