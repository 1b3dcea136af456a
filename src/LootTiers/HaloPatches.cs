/*
 * Gives ground loot and opened chests tier-colored glows by hooking two game methods to run after
 * them. Every spawned pickup gets one RarityHalo component. It is configured again on each spawn,
 * or switched off when the halo setting is off or the item is money or collected automatically,
 * and the same exclusion rule gates chests. When a chest interaction reports success, its loot
 * item and glow objects are read from private fields and handed to a ChestTint, which repaints
 * them every frame for six seconds.
 */
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using SulfurMods.Common;
using UnityEngine;
using Rarity = SulfurMods.Common.Rarity;

namespace SulfurMods.LootTiers
{
    /// <summary>Hooks for the ground halo under spawned items and the tier-colored glow of
    /// opened chests.</summary>
    internal static class HaloPatches
    {
        /// <summary>
        /// Must run after the Ground glow settings are bound, since both postfixes read
        /// Plugin.HaloEnabled. The postfix methods are looked up by name, so nameof keeps these
        /// strings in step with the method names.
        /// </summary>
        internal static void Apply()
        {
            ModPlugin.Patch(typeof(HaloPatches), typeof(Pickup), nameof(Pickup.SetupAndSpawn),
                postfix: nameof(SetupAndSpawn_Postfix));
            ModPlugin.Patch(typeof(HaloPatches), typeof(Container), nameof(Container.OnInteract),
                postfix: nameof(Container_Postfix));
        }

        /// <summary>
        /// True for items that get no glow: a null definition, currency, or anything picked up or
        /// consumed automatically. The ground halo and the chest path both use it, so they exclude
        /// the same items.
        /// </summary>
        internal static bool Skip(ItemDefinition def) =>
            def == null || def is CurrencySO || def.automaticPickup || def.automaticConsume;

        /// <summary>
        /// The halo component is added once and kept on the pickup. Later spawns reconfigure it or
        /// turn it off rather than destroying it. Any exception goes to WarnOnce and is swallowed,
        /// so the game's own spawn carries on.
        /// </summary>
        private static void SetupAndSpawn_Postfix(Pickup __instance)
        {
            if (__instance == null) return;
            try
            {
                var halo = __instance.GetComponent<RarityHalo>();
                if (!Plugin.HaloEnabled.Value || Skip(__instance.ItemSO))
                {
                    if (halo != null) halo.Off();
                    return;
                }
                if (halo == null) halo = __instance.gameObject.AddComponent<RarityHalo>();
                halo.Configure(__instance);
            }
            catch (System.Exception e) { ModPlugin.WarnOnce("Halo setup failed", e); }
        }

        /// <summary>Recolors the glow of every light/particle in a chest that contains a real item,
        /// in that item's tier color.</summary>
        private static void Container_Postfix(Container __instance, bool __result)
        {
            // __result carries the game's return value; a failed interaction leaves the chest
            // untouched.
            if (!__result || !Plugin.HaloEnabled.Value || __instance == null) return;
            try
            {
                // lootItem, particleSystem and volumetricLightRenderer are private game fields
                // read by name through Traverse, so these strings must match the game's field
                // names exactly.
                var traverse = Traverse.Create(__instance);
                var item = traverse.Field("lootItem").GetValue<ItemDefinition>();
                if (item == null || Skip(item)) return;
                // Reuses a chest's existing ChestTint on repeat interactions instead of stacking
                // components.
                var tint = __instance.GetComponent<ChestTint>() ?? __instance.gameObject.AddComponent<ChestTint>();
                tint.Setup(Rarity.ColorOf(Rarity.TierOf(item)),
                           traverse.Field("particleSystem").GetValue<ParticleSystem>(),
                           traverse.Field("volumetricLightRenderer").GetValue<MeshRenderer>());
                ModPlugin.InfoOnce("chest:" + item.name, "Loot Tiers: chest glow recolored (" +
                    item.name + " = " + Rarity.Names[Rarity.TierOf(item)] + ").");
            }
            catch (System.Exception e) { ModPlugin.WarnOnce("Chest recolor failed", e); }
        }
    }

    /// <summary>Keeps re-applying the tier color to a chest's light and particles every frame for a
    /// few seconds, so they aren't put back to their default colors.</summary>
    internal class ChestTint : MonoBehaviour
    {
        /// <summary>
        /// Shared by all chests. Paint loads, writes and clears it within one call, so nothing
        /// carries over between renderers.
        /// </summary>
        private static readonly MaterialPropertyBlock mpb = new MaterialPropertyBlock();

        private Color color;
        private ParticleSystem ps;
        private MeshRenderer light;
        private float until;

        /// <summary>
        /// Starts a six-second repaint window. The particle start color is set, then the system is
        /// cleared and replayed, so particles already emitted in the old color vanish at once
        /// instead of fading out.
        /// </summary>
        internal void Setup(Color c, ParticleSystem p, MeshRenderer r)
        {
            color = c;
            ps = p;
            light = r;
            until = Time.time + 6f;
            enabled = true; // a repeat interaction after the window repaints again
            if (ps != null)
            {
                var main = ps.main;
                main.startColor = new ParticleSystem.MinMaxGradient(c);
                ps.Clear(true);
                ps.Play(true);
            }
            Paint();
        }

        private void LateUpdate()
        {
            // After the window the component disables itself, so LateUpdate stops running until the
            // next Setup; the light keeps the last property block written to it.
            if (Time.time > until)
            {
                enabled = false;
                return;
            }
            Paint();
        }

        /// <summary>
        /// Keeps the input's brightness (its strongest channel) and its alpha, but takes the hue
        /// from the tier color. Example: input (0.2, 0.5, 1.0, 0.8) with tier color (1, 0.5, 0)
        /// gives (1, 0.5, 0, 0.8).
        /// </summary>
        private Color Recolor(Color c)
        {
            float strongest = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            return new Color(color.r * strongest, color.g * strongest, color.b * strongest, c.a);
        }

        private void Paint()
        {
            if (ps != null)
            {
                var main = ps.main;
                if (main.startColor.color != color) main.startColor = new ParticleSystem.MinMaxGradient(color);
            }
            if (light == null) return;
            var mat = light.sharedMaterial;
            if (mat == null || mat.shader == null) return;
            light.GetPropertyBlock(mpb);
            var shader = mat.shader;
            int count = shader.GetPropertyCount();
            // Walks every color property the light's shader declares, so no property names need to
            // be known.
            for (int i = 0; i < count; i++)
            {
                if (shader.GetPropertyType(i) != UnityEngine.Rendering.ShaderPropertyType.Color) continue;
                int id = shader.GetPropertyNameId(i);
                Color c = mpb.HasColor(id) ? mpb.GetColor(id) : mat.GetColor(id);
                // already in tier color? leave it
                bool offTone = !Mathf.Approximately(c.r * color.g, c.g * color.r) ||
                               !Mathf.Approximately(c.g * color.b, c.b * color.g);
                // Rewriting colors that are already in tone would dim them every frame, because
                // Recolor multiplies by the tier color again. With tier color (0.8, 0.4, 0), the
                // color (0.8, 0.4, 0) would become (0.64, 0.32, 0), then (0.512, 0.256, 0). The
                // cross-product test treats any scalar multiple of the tier color as in tone,
                // black included.
                if (offTone) mpb.SetColor(id, Recolor(c));
            }
            light.SetPropertyBlock(mpb);
            // Empties the shared block before the next chest uses it.
            mpb.Clear();
        }
    }
}
