/*
 * Ranks items into five tiers by combining the game's own quality grade with a price ladder read
 * from config, and supplies the color for each tier. The three TierOf overloads add 75% of the
 * base price of fitted gems and enchantment items to the item's own price, and all of them end in
 * Compute. No result is cached until EnsureStats has found a loaded item database. The first time
 * it does, it builds per-category price statistics and writes a CSV tier table into the BepInEx
 * folder. Any config change drops the parsed colors, the parsed ladder and all cached tiers, so
 * they are rebuilt on next use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using UnityEngine;

namespace SulfurMods.Common
{
    /// <summary>
    /// Item tier from two things taken together: how good the game says the item is, and what it costs.
    /// Crossing a price on the ladder lifts an item toward Uncommon, Rare, Epic or Legendary, but the
    /// game's grade can never be lost and the price can never lift it more than one step above it.
    /// One shared ladder decides everything, which keeps the tooltip's word and the inventory's tint
    /// in agreement about rank.
    /// </summary>
    internal static class Rarity
    {
        internal static readonly string[] Names = { "Common", "Uncommon", "Rare", "Epic", "Legendary" };

        /// <summary>
        /// Fraction of a gem's or enchantment item's base price that is added to the host item's
        /// price: a 400 gem on an 800 item gives 800 + 300 = 1100.
        /// </summary>
        private const float AttachmentShare = 0.75f;

        private static ConfigEntry<string> cfgLadder;
        private static ConfigEntry<string>[] cfgColors; // common, uncommon, rare, epic, legendary

        /// <summary>
        /// Must run before ColorOf or LadderTier can see user settings; until then both fall back
        /// to built-in defaults.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            cfgLadder = cfg.Bind("Rarity", "PriceLadder", "250,1000,3500,7500",
                "Base price (sell value) needed for Uncommon, Rare, Epic, Legendary. Every item reaches at least the tier its value earns.");
            string[] def = { "#DCDCDC", "#6FE07C", "#93D6FF", "#C27BFF", "#FFC53D" };
            string[] names = { "Gray", "Green", "Blue", "Purple", "Gold" };
            cfgColors = new ConfigEntry<string>[5];
            for (int i = 0; i < 5; i++)
                cfgColors[i] = cfg.Bind("1. Tier colors", names[i], def[i], "Hex color for " + names[i].ToLowerInvariant() + " (" + Names[i] + ") items.");
            // SettingChanged fires for any entry in this config file, so a ladder edit also goes
            // through ColorsChanged.
            cfg.SettingChanged += (_, __) => ColorsChanged();
        }

        /// <summary>
        /// Clearing defCache matters because cached tiers depend on the ladder; colors and ladder
        /// are parsed again lazily on their next use.
        /// </summary>
        internal static void ColorsChanged() { colors = null; ladder = null; defCache.Clear(); }

        private static Color[] colors;

        internal static Color ColorOf(int tier)
        {
            if (colors == null)
            {
                colors = new Color[5];
                Color[] fallbacks = { new Color(0.70f, 0.70f, 0.70f), new Color(0.25f, 0.82f, 0.30f),
                    new Color(0.24f, 0.55f, 1.00f), new Color(0.67f, 0.31f, 1.00f), new Color(1.00f, 0.70f, 0.12f) };
                for (int i = 0; i < 5; i++)
                    colors[i] = Parse(cfgColors?[i]?.Value, fallbacks[i]);
            }
            // Out-of-range tiers are clamped, so -1 gets the Common color and 7 the Legendary one.
            return colors[Mathf.Clamp(tier, 0, 4)];
        }

        private static Color Parse(string hex, Color fallback)
        {
            return ColorUtility.TryParseHtmlString(hex?.Trim(), out Color c) ? c : fallback;
        }

        private static int[] ladder;

        private static int LadderTier(float price)
        {
            if (ladder == null)
            {
                try
                {
                    // Exactly four integers are needed. Extra entries are dropped by Take(4),
                    // while fewer entries or any non-number makes the whole ladder fall back to
                    // the defaults.
                    ladder = (cfgLadder?.Value ?? "").Split(',').Select(s => int.Parse(s.Trim())).Take(4).ToArray();
                    if (ladder.Length != 4) throw new FormatException();
                }
                catch { ladder = new[] { 250, 1000, 3500, 7500 }; }
            }
            int t = 0;
            // The result is one past the highest threshold reached. With the default ladder, a
            // price of 1000 passes 250 and 1000 but not 3500, so it gives 2 (Rare); anything under
            // 250 gives 0.
            for (int i = 0; i < ladder.Length; i++) if (price >= ladder[i]) t = i + 1;
            return t;
        }

        /// <summary>Per-category medians and dominant game tiers, built once from the item database.</summary>
        private class CatStats
        {
            public bool Informative;            // category has enough items and no single tier holds 70% of them
            public int Dominant;                // most frequent game tier (0..4)
            public float Median;                // category median price
            public readonly Dictionary<int, float> MedianByQuality = new Dictionary<int, float>();
            public readonly Dictionary<int, int> CountByQuality = new Dictionary<int, int>();
        }

        private static Dictionary<ItemType, CatStats> stats;

        internal static int TierOf(ItemDefinition def)
        {
            if (def == null) return 0;
            // Results are cached per definition only once statistics exist, so tiers computed
            // before the database loads are computed again later.
            if (!defCache.TryGetValue(def, out int cached))
            {
                cached = Compute(def, def.basePrice);
                if (stats != null) defCache[def] = cached;
            }
            return cached;
        }

        private static readonly Dictionary<ItemDefinition, int> defCache = new Dictionary<ItemDefinition, int>();

        /// <summary>
        /// The item in hand, gems and enchantments included. Gems and enchantments count at 75% of their
        /// base price. Items with nothing on them keep the cached number.
        /// </summary>
        internal static int TierOf(InventoryItem item)
        {
            if (item == null || item.itemDefinition == null) return 0;
            try
            {
                float extra = 0f;
                if (item.attachments != null)
                    foreach (ItemDefinition a in item.attachments)
                        if (a != null) extra += a.basePrice * AttachmentShare;
                if (item.enchantments != null)
                    foreach (EnchantmentDefinition e in item.enchantments)
                        if (e != null && e.ItemThatAppliedThis != null) extra += e.ItemThatAppliedThis.basePrice * AttachmentShare;
                // With nothing fitted, the shared per-definition cache answers; otherwise the
                // summed price is ranked fresh on each call and never cached.
                if (extra <= 0f) return TierOf(item.itemDefinition);
                return Compute(item.itemDefinition, item.itemDefinition.basePrice + extra);
            }
            catch { return TierOf(item.itemDefinition); }
        }

        /// <summary>
        /// The same answer from raw save data, for code that runs while the inventory is being read back
        /// and the item's own references are not filled in yet.
        /// </summary>
        internal static int TierOf(ItemDefinition def, InventoryData data)
        {
            if (def == null) return 0;
            if (data == null) return TierOf(def);
            try
            {
                float extra = 0f;
                if (data.attachmentIds != null)
                    foreach (ItemId id in data.attachmentIds)
                    {
                        // Invalid IDs are skipped. Enchantments are counted through the item asset
                        // their ID points to, which matches the live overload's use of the item
                        // that applied them.
                        ItemDefinition a = id.IsValid ? id.GetAsset() : null;
                        if (a != null) extra += a.basePrice * AttachmentShare;
                    }
                if (data.enchantmentIds != null)
                    foreach (ItemId id in data.enchantmentIds)
                    {
                        ItemDefinition e = id.IsValid ? id.GetAsset() : null;
                        if (e != null) extra += e.basePrice * AttachmentShare;
                    }
                if (extra <= 0f) return TierOf(def);
                return Compute(def, def.basePrice + extra);
            }
            catch { return TierOf(def); }
        }

        private static int Compute(ItemDefinition def, float price)
        {
            EnsureStats();

            // Quality is clamped to 0..4 so that out-of-range enum values still index Names and
            // the colors.
            int q = Mathf.Clamp((int)def.itemQuality, 0, 4);
            int fromPrice = LadderTier(price);
            // Worked cases: quality 1 at price 4000 gives ladder tier 3, which is capped at 2, so
            // the item is Rare. Quality 3 at price 100 gives ladder tier 0 and keeps 3, so the
            // item is Epic.
            return Mathf.Clamp(Mathf.Max(q, Mathf.Min(fromPrice, q + 1)), 0, 4);
        }

        private static ItemType SafeCategory(ItemDefinition def)
        {
            // An exception from LootType files the item under ItemType.none instead of aborting
            // the statistics pass.
            try { return def.LootType; } catch { return ItemType.none; }
        }

        /// <summary>Builds the per-category statistics once from the live item database.</summary>
        private static void EnsureStats()
        {
            if (stats != null) return;

            List<ItemDefinition> rawList;
            try { rawList = StaticInstance<AsyncAssetLoading>.Instance?.itemDatabase?.GetRawList(); }
            catch { rawList = null; }
            // Returning without setting stats leaves the build to be tried again on the next
            // Compute call.
            if (rawList == null || rawList.Count == 0) return; // database not loaded yet

            Dictionary<ItemType, List<ItemDefinition>> byCat = new Dictionary<ItemType, List<ItemDefinition>>();
            foreach (ItemDefinition d in rawList)
            {
                // Deprecated items and items priced at 1 or less are left out of the statistics,
                // although the report below still lists the non-deprecated ones.
                if (d == null || d.deprecated || d.basePrice <= 1) continue;
                ItemType ct = SafeCategory(d);
                if (!byCat.TryGetValue(ct, out List<ItemDefinition> list)) byCat[ct] = list = new List<ItemDefinition>();
                list.Add(d);
            }

            Dictionary<ItemType, CatStats> built = new Dictionary<ItemType, CatStats>();
            foreach (KeyValuePair<ItemType, List<ItemDefinition>> kv in byCat)
            {
                List<ItemDefinition> items = kv.Value;
                CatStats st = new CatStats();

                st.Median = Median(items.Select(d => (float)d.basePrice));

                foreach (IGrouping<int, ItemDefinition> g in items.GroupBy(d => Mathf.Clamp((int)d.itemQuality, 0, 4)))
                {
                    st.CountByQuality[g.Key] = g.Count();
                    st.MedianByQuality[g.Key] = Median(g.Select(d => (float)d.basePrice));
                }

                // Dominant tier = most frequent game rating in the category
                KeyValuePair<int, int> top = st.CountByQuality.OrderByDescending(p => p.Value).First();
                st.Dominant = top.Key;
                // Example: 10 items with 6 sharing one quality gives 0.6, so the category counts
                // as informative; 7 of 10, or fewer than 8 items in all, does not. On a count tie,
                // the group met first in the category wins, because OrderByDescending keeps the
                // original order.
                st.Informative = items.Count >= 8 && (float)top.Value / items.Count < 0.70f;

                built[kv.Key] = st;
            }

            // Must be assigned before WriteReport, because the report calls Compute, which calls
            // EnsureStats; with stats still null, that would start the build again recursively.
            stats = built;
            defCache.Clear();
            WriteReport(rawList);
        }

        private static float Median(IEnumerable<float> values)
        {
            float[] arr = values.OrderBy(v => v).ToArray();
            if (arr.Length == 0) return 0f;
            // An even count averages the two middle values, so 1, 3, 5, 7 gives 4; an empty input
            // gives 0.
            return arr.Length % 2 == 1 ? arr[arr.Length / 2] : (arr[arr.Length / 2 - 1] + arr[arr.Length / 2]) / 2f;
        }

        private static void WriteReport(List<ItemDefinition> all)
        {
            try
            {
                StringBuilder sb = new StringBuilder("category,tier,price,game_quality,item\n");
                int[] counts = new int[5];
                // Sorted by category name, then by price, so the CSV reads as a price ramp within
                // each category.
                foreach (ItemDefinition d in all.Where(d => d != null && !d.deprecated).OrderBy(d => SafeCategory(d).ToString()).ThenBy(d => d.basePrice))
                {
                    int t = Compute(d, d.basePrice);
                    counts[t]++;
                    sb.Append(SafeCategory(d)).Append(',').Append(Names[t]).Append(',')
                      .Append(d.basePrice).Append(',').Append(d.itemQuality).Append(',').Append(d.name).Append('\n');
                }
                // Any IO failure is caught and logged as a warning and does not affect the tiers
                // themselves.
                System.IO.File.WriteAllText(System.IO.Path.Combine(Paths.BepInExRootPath, "SulfurQoL_rarity.csv"), sb.ToString());
                ModPlugin.Log.LogInfo($"Rarity table built from {all.Count} items: " +
                    string.Join(", ", Enumerable.Range(0, 5).Select(i => $"{Names[i]} {counts[i]}")) + " (full list in BepInEx/SulfurQoL_rarity.csv)");
            }
            catch (Exception e) { ModPlugin.Log.LogWarning("Could not write rarity report: " + e.Message); }
        }
    }
}
