/*
 * Harmony postfixes on the game's slot color update and on item tooltip setup, both driven by
 * Rarity. After the game's UpdateColor has set a backpack or gear slot's background, the postfix
 * reads that slot's private fields. If the background still shows the occupied fill, it blends the
 * fill toward the item's tier color. After an item description is set up for an inventory item, a
 * colored tier label is appended to its short and full titles. Each Apply resolves the private
 * fields first; if a field name is missing, that part is skipped with a warning and nothing is
 * patched for it.
 */
using System;
using HarmonyLib;
using SulfurMods.Common;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace SulfurMods.LootTiers
{
    /// <summary>Paints each slot toward its item's tier color when the slot fills or empties.</summary>
    internal static class TintPatches
    {
        private static AccessTools.FieldRef<GridSlotVisual, Image> gBg;
        private static AccessTools.FieldRef<GridSlotVisual, Color> gOccupied;
        private static AccessTools.FieldRef<GridSlotVisual, GridSlot> gSlot;
        private static AccessTools.FieldRef<PaperdollSlot, Image> pBg;
        private static AccessTools.FieldRef<PaperdollSlot, Color> pOccupied;

        /// <summary>
        /// Backpack and gear slots are set up in separate try blocks, so a missing field on one
        /// type leaves the other working.
        /// </summary>
        internal static void Apply()
        {
            Type host = typeof(TintPatches);
            try
            {
                gBg = AccessTools.FieldRefAccess<GridSlotVisual, Image>("backgroundImage");
                gOccupied = AccessTools.FieldRefAccess<GridSlotVisual, Color>("occupiedColor");
                gSlot = AccessTools.FieldRefAccess<GridSlotVisual, GridSlot>("gridSlot");
                ModPlugin.Patch(host, typeof(GridSlotVisual), "UpdateColor", Type.EmptyTypes, postfix: "Grid_Postfix", priority: Priority.High);
            }
            catch (Exception e) { ModPlugin.Log.LogWarning("Backpack colors disabled, slot fields not found: " + e.Message); }
            try
            {
                pBg = AccessTools.FieldRefAccess<PaperdollSlot, Image>("backgroundImage");
                pOccupied = AccessTools.FieldRefAccess<PaperdollSlot, Color>("occupiedColor");
                ModPlugin.Patch(host, typeof(PaperdollSlot), "UpdateColor", Type.EmptyTypes, postfix: "Doll_Postfix", priority: Priority.High);
            }
            catch (Exception e) { ModPlugin.Log.LogWarning("Gear slot colors disabled, slot fields not found: " + e.Message); }
        }

        private static void Grid_Postfix(GridSlotVisual __instance)
        {
            if (!Plugin.TintEnabled.Value) return;
            // The grid visual reaches its item through its GridSlot, which may be null; Paint then
            // does nothing.
            try { GridSlot slot = gSlot(__instance); Paint(gBg(__instance), gOccupied(__instance), slot == null ? null : slot.ItemInSlot); }
            catch (Exception e) { ModPlugin.WarnOnce("Backpack color failed", e); }
        }

        private static void Doll_Postfix(PaperdollSlot __instance)
        {
            if (!Plugin.TintEnabled.Value) return;
            try { Paint(pBg(__instance), pOccupied(__instance), __instance.itemInSlot); }
            catch (Exception e) { ModPlugin.WarnOnce("Gear slot color failed", e); }
        }

        private static void Paint(Image bg, Color occupied, InventoryItem item)
        {
            if (bg == null || item == null || item.itemDefinition == null) return;
            if (!Same(bg.color, occupied)) return; // only recolor slots showing the occupied fill
            int tier = Rarity.TierOf(item);
            Color target = Rarity.ColorOf(tier);
            // TintStrength picks the blend point: 0 keeps the game's fill, 1 gives the pure tier
            // color, and 0.5 lands halfway between them.
            Color c = Color.Lerp(occupied, target, Plugin.TintStrength.Value);
            // Alpha is raised to at least TintOpacity but never drops below the game's own fill
            // alpha.
            c.a = Mathf.Max(occupied.a, Plugin.TintOpacity.Value);
            // Once painted, the background no longer matches the occupied color, so a later run on
            // the same slot skips it unless the game has reset the color first.
            bg.color = c;
            ModPlugin.InfoOnce("tint", $"Inventory color active (occupied fill {occupied}, first: {item.itemDefinition.name} = {Rarity.Names[tier]}).");
        }

        private static bool Same(Color a, Color b)
        {
            // Each channel may differ by less than 0.004, about one step of 255, instead of
            // requiring exact float equality.
            return Mathf.Abs(a.r - b.r) < 0.004f && Mathf.Abs(a.g - b.g) < 0.004f && Mathf.Abs(a.b - b.b) < 0.004f && Mathf.Abs(a.a - b.a) < 0.004f;
        }
    }

    /// <summary>Adds the colored tier word next to the item name when hovering an item.</summary>
    internal static class TooltipTier
    {
        private static AccessTools.FieldRef<PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription, TMPro.TextMeshProUGUI> shortTitle, fullTitle;

        internal static void Apply()
        {
            try
            {
                shortTitle = AccessTools.FieldRefAccess<PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription, TMPro.TextMeshProUGUI>("titleTextShort");
                fullTitle = AccessTools.FieldRefAccess<PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription, TMPro.TextMeshProUGUI>("titleTextFull");
            }
            catch (Exception e) { ModPlugin.Log.LogWarning("Tooltip tier disabled, title fields not found: " + e.Message); return; }
            // Only the Setup overload that takes a single InventoryItem is patched.
            ModPlugin.Patch(typeof(TooltipTier), typeof(PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription), "Setup",
                new[] { typeof(InventoryItem) }, postfix: "Setup_Postfix");
        }

        private static void Setup_Postfix(PerfectRandom.Sulfur.Core.UI.ItemDescription.ItemDescription __instance, InventoryItem inventoryItem)
        {
            if (!Plugin.TooltipTierEnabled.Value) return;
            if (inventoryItem == null || inventoryItem.itemDefinition == null) return;
            try
            {
                int tier = Rarity.TierOf(inventoryItem);
                string hex = ColorUtility.ToHtmlStringRGB(Rarity.ColorOf(tier));
                // Small tier chip right after the item name (skipped when a chip is already there)
                string chip = $"  <size=70%><mark=#1b1612E6 padding=\"6,6,2,2\"><color=#{hex}>{Rarity.Names[tier]}</color></mark></size>";
                // Both title texts are checked, but titles that are hidden or have null text are
                // left alone.
                foreach (TMPro.TextMeshProUGUI t in new[] { shortTitle(__instance), fullTitle(__instance) })
                {
                    // Checking for an existing mark tag keeps repeated Setup calls on unchanged
                    // text from stacking chips; a title that already holds any mark tag gets no
                    // chip.
                    if (t != null && t.gameObject.activeSelf && t.text != null && !t.text.Contains("<mark"))
                        t.text += chip;
                }
                ModPlugin.InfoOnce("tooltiptier", "Tooltip tier: " + inventoryItem.itemDefinition.name + " = " + Rarity.Names[tier] + ".");
            }
            catch (Exception e) { ModPlugin.WarnOnce("Tooltip tier failed", e); }
        }
    }
}
