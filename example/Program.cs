/*
 * Plays the host's part for Loot Tiers with the stand-ins in stubs/: loads the game's item
 * database, creates the plug-in as the BepInEx loader does, then plays the game's part for each
 * job (items on the ground, chests, inventory slots, the tooltip) and prints what the plug-in did.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using PerfectRandom.Sulfur.Core.World;
using SulfurMods.Common;
using SulfurMods.LootTiers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tooltip = PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription;

// Ids are handed out in creation order from 1, so the knife gets 1 and the coins, made last, get
// 10; ItemId.IsValid counts only values above 0 as ids.
int nextId = 1;
ItemDefinition Item(string name, ItemType type, ItemQuality quality, int price) =>
    new ItemDefinition { id = nextId++, name = name, LootType = type, itemQuality = quality, basePrice = price };

// The game's side: its item database is loaded before any plug-in.
var knife = Item("Kitchen Knife", ItemType.Weapon, ItemQuality.Common, 40);
var pistol = Item("Service Pistol", ItemType.Weapon, ItemQuality.Uncommon, 800);
var rifle = Item("Hunting Rifle", ItemType.Weapon, ItemQuality.Uncommon, 4000);
var vest = Item("Plate Vest", ItemType.Armor, ItemQuality.Epic, 100);
var helmet = Item("Combat Helmet", ItemType.Armor, ItemQuality.Rare, 3200);
var crown = Item("Sulfur Crown", ItemType.Valuable, ItemQuality.Legendary, 9000);
var ruby = Item("Ruby", ItemType.Attachment, ItemQuality.Uncommon, 400);
var medkit = Item("Medkit", ItemType.Consumable, ItemQuality.Common, 120);
medkit.automaticPickup = true;
var prototype = Item("Old Prototype", ItemType.Weapon, ItemQuality.Rare, 3000);
prototype.deprecated = true;
// CurrencySO derives from ItemDefinition, so the coins share the database list and the id counter,
// and their itemQuality stays at the enum's first value, Common.
var coins = new CurrencySO { id = nextId++, name = "Coins", LootType = ItemType.Valuable, basePrice = 1 };
// Adding AsyncAssetLoading wakes it, as Unity does, which makes it StaticInstance.Instance; from
// then on ItemId.GetAsset finds these definitions by id.
new GameObject("Game").AddComponent<AsyncAssetLoading>().itemDatabase.GetRawList()
    .AddRange(new[] { knife, pistol, rifle, vest, helmet, crown, ruby, medkit, prototype, coins });

Console.WriteLine("== The loader creates the plug-in");
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The path is rebuilt by hand, and BaseUnityPlugin names the file after its GUID, so this matches
// the real file only while the plug-in's GUID is local.sulfur.loottiers.
Console.WriteLine("settings file: " + Path.Combine(Paths.ConfigPath, "local.sulfur.loottiers.cfg"));

Console.WriteLine("\n== Item tiers");
// Formats a tier index as its name plus six hex digits with no alpha; each channel is clamped to
// 0..1 and rounded, so 0.5 becomes 128, written 80.
string Tier(int t) => $"{Rarity.Names[t]} #{ColorUtility.ToHtmlStringRGB(Rarity.ColorOf(t))}";
foreach (ItemDefinition d in new[] { knife, pistol, rifle, vest, crown })
    Console.WriteLine($"  {d.name,-15} quality {d.itemQuality,-9} price {d.basePrice,5} -> {Tier(Rarity.TierOf(d))}");
var gemmedPistol = new InventoryItem { itemDefinition = pistol, attachments = { ruby } };
Console.WriteLine($"  {pistol.name} with a {ruby.name} fitted ({pistol.basePrice} + 75% of {ruby.basePrice}) -> {Tier(Rarity.TierOf(gemmedPistol))}");
Console.WriteLine("  report written to " + Path.Combine(Paths.BepInExRootPath, "SulfurQoL_rarity.csv"));

// Returns the first T on the component's object or any child, inactive ones included, or null when
// there is none.
T Part<T>(Component c) => c.gameObject.GetComponentsInChildren<T>(true).FirstOrDefault();
// Returns the colour a renderer draws: a value in its property block overrides the shared
// material, so the block is read first and the material only as a fallback.
Color Shown(Renderer r, string property)
{
    var block = new MaterialPropertyBlock();
    r.GetPropertyBlock(block);
    int id = Shader.PropertyToID(property);
    return block.HasColor(id) ? block.GetColor(id) : r.sharedMaterial.GetColor(id);
}

Console.WriteLine("\n== Ground glow, one pickup per tier, money and an auto-pickup, after 6 s of frames");
Pickup[] pickups = new[] { knife, pistol, rifle, vest, crown, coins, medkit }.Select(d =>
{
    var p = new GameObject(d.name).AddComponent<Pickup>();
    p.SetupAndSpawn(d, new InventoryData());
    return p;
}).ToArray();
// 60 frames of 0.1 s make 6 s, which is still inside the 10 s landing clips that the pickups
// start.
for (int i = 0; i < 60; i++) Time.RunFrame(0.1f);
GameObject Copy(Pickup p) => p.gameObject.GetComponentsInChildren<Animator>(true).FirstOrDefault(a => a.gameObject.name == "SulfurQoL_RarityHalo")?.gameObject;
foreach (Pickup p in pickups)
{
    GameObject copy = Copy(p);
    if (copy == null) { Console.WriteLine($"  {p.ItemSO.name,-15} no halo"); continue; }
    Light light = Part<Light>(p);
    // Indexing [0] needs the copy to hold at least one SpriteRenderer and one MeshRenderer, or
    // this line throws.
    Console.WriteLine($"  {p.ItemSO.name,-15} {Rarity.Names[Rarity.TierOf(p.ItemSO)],-9} floor {copy.GetComponentsInChildren<SpriteRenderer>(true)[0].color}" +
        $"  pillar {Shown(copy.GetComponentsInChildren<MeshRenderer>(true)[0], "_TintColor")}" +
        $"  light {(light != null && light.enabled ? $"on {light.intensity:0.00}" : "off")}" +
        $"  game's halo {(p.effectAnimator.gameObject.activeSelf ? "shown" : "hidden")}" +
        $"  landing {(copy.GetComponent<Animator>().enabled ? "running" : "frozen")}");
}
// Setting Value saves the settings file and raises SettingChanged, but only when the value
// actually changes; one frame is run before the counts are taken.
Plugin.HaloEnabled.Value = false;
Time.RunFrame(0.1f);
// A pickup with no copy or no light gives null here, which does not equal true, so it counts as
// off.
Console.WriteLine($"  Ground glow off, one frame later: {pickups.Count(p => Copy(p)?.activeSelf == true)} copies shown, " +
    $"{pickups.Count(p => Part<Light>(p)?.enabled == true)} lights on");
Plugin.HaloEnabled.Value = true;
Time.RunFrame(0.1f);
Console.WriteLine($"  Ground glow on again: {pickups.Count(p => Copy(p)?.activeSelf == true)} copies shown, " +
    $"{pickups.Count(p => Part<Light>(p)?.enabled == true)} lights on");

Console.WriteLine("\n== Chest glow");
var epicChest = new GameObject("Epic chest").AddComponent<Container>();
epicChest.SetLoot(vest);
var moneyChest = new GameObject("Money chest").AddComponent<Container>();
moneyChest.SetLoot(coins);
// OnInteract succeeds only once per chest and only when loot was set, so both calls print True
// here.
Console.WriteLine($"  opened: {vest.name} chest {epicChest.OnInteract()}, money chest {moneyChest.OnInteract()}");
for (int i = 0; i < 10; i++) Time.RunFrame(0.1f);
foreach (Container c in new[] { epicChest, moneyChest })
    Console.WriteLine($"  {c.gameObject.name,-12} particles {Part<ParticleSystem>(c).main.startColor.color}  light {Shown(Part<MeshRenderer>(c), "_Color")}");
// These 60 frames add 6 s to the earlier 1 s, giving the 7 s that the next line reports.
for (int i = 0; i < 60; i++) Time.RunFrame(0.1f);
Console.WriteLine($"  after 7 s the Epic chest's tint is {(epicChest.GetComponent<ChestTint>().enabled ? "still on" : "switched off")}");

Console.WriteLine("\n== Inventory slot colours");
var backpackSlot = new GameObject("Backpack slot").AddComponent<GridSlotVisual>();
backpackSlot.Bind(new GridSlot { ItemInSlot = new InventoryItem { itemDefinition = rifle } });
var emptySlot = new GameObject("Empty slot").AddComponent<GridSlotVisual>();
emptySlot.Bind(new GridSlot());
var gearSlot = new GameObject("Gear slot").AddComponent<PaperdollSlot>();
var gemmedHelmet = new InventoryItem { itemDefinition = helmet, attachments = { ruby } };
gearSlot.itemInSlot = gemmedHelmet;
// Neither Bind nor the itemInSlot field recolours a slot, so UpdateColor is called by hand for
// each.
backpackSlot.UpdateColor();
emptySlot.UpdateColor();
gearSlot.UpdateColor();
Console.WriteLine($"  backpack, {rifle.name} ({Rarity.Names[Rarity.TierOf(rifle)]}): {Part<Image>(backpackSlot).color}");
Console.WriteLine($"  gear, {helmet.name} with a {ruby.name} ({Rarity.Names[Rarity.TierOf(gemmedHelmet)]}): {Part<Image>(gearSlot).color}");
Console.WriteLine($"  backpack, empty: {Part<Image>(emptySlot).color}");

Console.WriteLine("\n== Tier in the item tooltip");
var tooltip = new GameObject("Tooltip").AddComponent<Tooltip>();
// The gemmed helmet is passed twice to show the titles after a second Setup on the same tooltip
// and item.
foreach (InventoryItem item in new[] { new InventoryItem { itemDefinition = rifle }, gemmedHelmet, gemmedHelmet })
{
    tooltip.Setup(item);
    // Awake makes TitleShort before TitleFull, so in child order the short title is at 0 and the
    // full one at 1.
    TextMeshProUGUI[] titles = tooltip.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
    Console.WriteLine($"  short: {titles[0].text}\n  full:  {titles[1].text}");
}
