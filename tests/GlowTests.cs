using System.Linq;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using SulfurMods.Common;
using SulfurMods.LootTiers;
using UnityEngine;
using Xunit;

public class GlowTests
{
    private static Pickup Spawn(ItemDefinition def)
    {
        // AddComponent runs the pickup's Awake at once, before SetupAndSpawn (one of the patched
        // methods) is called with empty inventory data.
        var p = new GameObject(def.name).AddComponent<Pickup>();
        p.SetupAndSpawn(def, new InventoryData());
        return p;
    }

    private static GameObject Copy(Pickup p) =>
        p.gameObject.GetComponentsInChildren<Animator>(true).Select(a => a.gameObject).Single(g => g.name == "SulfurQoL_RarityHalo");

    private static void Frames(int count)
    {
        // Each frame adds 0.1 s to Time.time, so ten frames make one second.
        for (int i = 0; i < count; i++) Time.RunFrame(0.1f);
    }

    [Fact]
    public void ARareItemGlowsInTheRareColourWithALightAndFreezesAtTheChosenMoment()
    {
        Pickup pickup = Spawn(Host.Item(ItemQuality.Rare, 1500));
        Color rare = Rarity.ColorOf(2);
        Frames(10);
        GameObject copy = Copy(pickup);
        Assert.True(copy.GetComponent<Animator>().enabled);
        Frames(10);
        // The animator runs through the first second and is switched off by the second one.
        Assert.False(copy.GetComponent<Animator>().enabled);
        // The game's own effect object is switched off while the halo shows.
        Assert.False(pickup.effectAnimator.gameObject.activeSelf);
        Assert.False(copy.GetComponentsInChildren<ParticleSystemRenderer>(true)[0].enabled);
        // The game's floor circle (1, 0.95, 0.8, 0.5): alpha x FloorBrightness 1.6 x tier level 0.9.
        Host.Near(new Color(rare.r, rare.g, rare.b, 0.72f), copy.GetComponentsInChildren<SpriteRenderer>(true)[0].color);
        // The game's pillar (1, 0.9, 0.6, 0.8): rgb x (0.8 + 0.2 x 0.9), alpha x PillarBrightness 0.75 x 0.9.
        Host.Near(new Color(rare.r * 0.98f, rare.g * 0.98f, rare.b * 0.98f, 0.54f),
            Host.Shown(copy.GetComponentsInChildren<MeshRenderer>(true)[0], "_TintColor"));
        Light light = Host.Part<Light>(pickup);
        Assert.True(light.enabled);
        Assert.Equal(rare, light.color);
        Assert.Equal(0.3f, light.intensity, 4);
    }

    [Fact]
    public void MoneyAndAutoPickupsGetNoHaloAndTheSettingHidesAndShowsTheOne()
    {
        // A currency item and an automatic pickup both get no RarityHalo component at all.
        Assert.Null(Spawn(Host.Item(ItemQuality.Rare, 1500, new CurrencySO())).GetComponent<RarityHalo>());
        ItemDefinition medkit = Host.Item(ItemQuality.Rare, 1500);
        medkit.automaticPickup = true;
        Assert.Null(Spawn(medkit).GetComponent<RarityHalo>());

        Pickup gray = Spawn(Host.Item(ItemQuality.Common, 10)), epic = Spawn(Host.Item(ItemQuality.Epic, 100));
        epic.SetupAndSpawn(epic.ItemSO, new InventoryData());
        Frames(1);
        // Gray pillar: 0.8 x PillarBrightness 0.75 x GrayPillarBrightness 0.7 x tier level 0.45.
        Assert.Equal(0.189f, Host.Shown(Copy(gray).GetComponentsInChildren<MeshRenderer>(true)[0], "_TintColor").a, 3);
        GameObject copy = Copy(epic);
        Plugin.HaloEnabled.Value = false;
        try
        {
            Frames(1);
            Assert.False(copy.activeSelf);
            Assert.False(Host.Part<Light>(epic).enabled);
        }
        finally { Plugin.HaloEnabled.Value = true; }
        Frames(1);
        Assert.True(copy.activeSelf);
        Assert.True(Host.Part<Light>(epic).enabled);
    }

    [Fact]
    public void AnOpenedChestGlowsInItsLootsTierColourButNotForMoneyOrAFailedInteraction()
    {
        Container Chest(ItemDefinition loot)
        {
            var c = new GameObject("Chest").AddComponent<Container>();
            c.SetLoot(loot);
            return c;
        }
        // The untouched chest has no loot and is never opened, so it keeps the game's own glow as
        // the reference.
        Container chest = Chest(Host.Item(ItemQuality.Rare, 1500)), money = Chest(Host.Item(ItemQuality.Rare, 1500, new CurrencySO())),
            opened = Chest(Host.Item(ItemQuality.Rare, 1500)), untouched = Chest(null);
        Plugin.HaloEnabled.Value = false;
        // The chest is opened while halos are off; its second interaction below is the failed one.
        try { Assert.True(opened.OnInteract()); }
        finally { Plugin.HaloEnabled.Value = true; }
        Assert.True(chest.OnInteract());
        Assert.True(money.OnInteract());
        Assert.False(opened.OnInteract());
        Time.RunFrame(0.1f);

        Color rare = Rarity.ColorOf(2);
        Assert.Equal(rare, Host.Part<ParticleSystem>(chest).main.startColor.color);
        // The game's glow (1, 0.8, 0.45, 0.9) keeps its brightness and alpha in the Rare hue.
        Host.Near(new Color(rare.r, rare.g, rare.b, 0.9f), Host.Shown(Host.Part<MeshRenderer>(chest), "_Color"));
        foreach (Container c in new[] { money, opened })
        {
            Assert.Equal(Host.Part<ParticleSystem>(untouched).main.startColor.color, Host.Part<ParticleSystem>(c).main.startColor.color);
            Assert.Equal(Host.Shown(Host.Part<MeshRenderer>(untouched), "_Color"), Host.Shown(Host.Part<MeshRenderer>(c), "_Color"));
        }
    }
}
