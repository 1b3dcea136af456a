/*
 * Drives the game's inventory slot and tooltip methods, once with a setting off and once with it
 * on. It compares the tinted colours and tooltip titles with the game's unpatched ones.
 */
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using SulfurMods.Common;
using SulfurMods.LootTiers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemDescription = PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription;

public class InventoryTests
{
    [Fact]
    public void FilledSlotsBlendTowardTheirTierColourAndEmptyOrDisabledOnesKeepTheGames()
    {
        var backpack = new GameObject("Backpack slot").AddComponent<GridSlotVisual>();
        backpack.Bind(new GridSlot { ItemInSlot = new InventoryItem { itemDefinition = Host.Item(ItemQuality.Rare, 1500) } });
        var empty = new GameObject("Empty slot").AddComponent<GridSlotVisual>();
        empty.Bind(new GridSlot());
        var gear = new GameObject("Gear slot").AddComponent<PaperdollSlot>();
        // 3200 and 75% of a 400 gem reach the Epic step.
        gear.itemInSlot = new InventoryItem { itemDefinition = Host.Item(ItemQuality.Rare, 3200), attachments = { Host.Item(ItemQuality.Common, 400) } };
        Plugin.TintEnabled.Value = false;
        try
        {
            // This pass, with tinting off, records the game's own slot colours as the baseline.
            backpack.UpdateColor();
            gear.UpdateColor();
            empty.UpdateColor();
        }
        finally { Plugin.TintEnabled.Value = true; }
        Color occupied = Host.Part<Image>(backpack).color, emptyColor = Host.Part<Image>(empty).color;
        // A paperdoll slot and a backpack slot share the game's occupied colour.
        Assert.Equal(occupied, Host.Part<Image>(gear).color);

        backpack.UpdateColor();
        gear.UpdateColor();
        empty.UpdateColor();
        // ColorMix 0.9 of the tier colour; alpha raised to Opacity 0.2 over the game's 0.12.
        Color Painted(int tier) => new Color(occupied.r + (Rarity.ColorOf(tier).r - occupied.r) * 0.9f,
            occupied.g + (Rarity.ColorOf(tier).g - occupied.g) * 0.9f, occupied.b + (Rarity.ColorOf(tier).b - occupied.b) * 0.9f, 0.2f);
        Host.Near(Painted(2), Host.Part<Image>(backpack).color);
        // Tier 3 is Epic here, and tier 2 is Rare.
        Host.Near(Painted(3), Host.Part<Image>(gear).color);
        // Empty slots are never tinted.
        Assert.Equal(emptyColor, Host.Part<Image>(empty).color);
    }

    [Fact]
    public void TheTooltipGetsOneTierChipAfterTheNameUnlessShowTierIsOff()
    {
        var item = new InventoryItem { itemDefinition = Host.Item(ItemQuality.Rare, 1500) };
        var tooltip = new GameObject("Tooltip").AddComponent<ItemDescription>();
        // The titles are collected before Setup, and the checks below read the same label objects.
        TextMeshProUGUI[] titles = tooltip.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
        string name = item.itemDefinition.name;
        tooltip.Setup(item);
        // Setup runs twice, yet the check below expects exactly one chip.
        tooltip.Setup(item);
        // #93D6FF is the tier-2 colour value that RarityTests writes back after its run.
        Assert.All(titles, t => Assert.Equal(name + "  <size=70%><mark=#1b1612E6 padding=\"6,6,2,2\"><color=#93D6FF>Rare</color></mark></size>", t.text));
        Plugin.TooltipTierEnabled.Value = false;
        try { tooltip.Setup(item); }
        finally { Plugin.TooltipTierEnabled.Value = true; }
        Assert.All(titles, t => Assert.Equal(name, t.text));
    }
}
