/*
 * Puts a recolored duplicate of each ground item's landing effect under the item and hides the
 * game's own effect. It then stops the duplicate's animation at a chosen moment, so the halo stays
 * lit until pickup. Configure runs on every spawn: it builds the duplicate once, records its
 * sprites' and particles' original colors, clears earlier paint, restarts the landing animation
 * for the item's tier and sets up an optional point light. LateUpdate then repaints every frame
 * until the animation is frozen, and four times a second afterwards. Paint keeps each element's
 * brightness but swaps its hue to the tier color, and remembers what it wrote so repeated passes
 * do not compound.
 */
using HarmonyLib;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using System;
using System.Collections.Generic;
using System.Globalization;
using SulfurMods.Common;
using UnityEngine;
using Object = UnityEngine.Object;
using Rarity = SulfurMods.Common.Rarity;

namespace SulfurMods.LootTiers
{
    /// <summary>Colors a copy of the game's own loot halo (PickupFX_Halo, instantiated by Pickup)
    /// under each item on the ground, and freezes its landing sequence at a configurable moment so
    /// it stays like that until the item is picked up.</summary>
    internal class RarityHalo : MonoBehaviour
    {
        private Pickup pickup;
        private GameObject copy;
        private Animator anim;
        private Light glow;
        private int tier;
        private Color color;
        private float strength;

        // Sprites and Particles in the copied FX: remembered with their original colors.
        private readonly List<(SpriteRenderer, Color)> sprites = new List<(SpriteRenderer, Color)>();
        /// <summary>
        /// Filled only when the duplicate is first built. Later Configure calls reuse these
        /// entries, so they never hold duplicates and always keep the effect's authored colors.
        /// </summary>
        private readonly List<(ParticleSystem, ParticleSystem.MinMaxGradient)> particles =
            new List<(ParticleSystem, ParticleSystem.MinMaxGradient)>();

        // Last color written per renderer+property (and per sprite), with the color it was made from.
        private readonly Dictionary<(Renderer, int), (Color, Color)> lastMat =
            new Dictionary<(Renderer, int), (Color, Color)>();
        /// <summary>
        /// Item1 is the color Paint wrote and Item2 the source it came from. If the live color
        /// still equals Item1, nothing else changed it and Item2 is used again as the source.
        /// Otherwise the new live color becomes the source. Without this, each pass would rescale
        /// its own output.
        /// </summary>
        private readonly Dictionary<SpriteRenderer, (Color, Color)> lastSprite =
            new Dictionary<SpriteRenderer, (Color, Color)>();

        private float spawnTime;
        private float landTime;
        /// <summary>
        /// landed means the settle clock has started, frozen means the animator is stopped, and
        /// active means LateUpdate does any work at all.
        /// </summary>
        private bool landed;
        private bool frozen;
        private bool active;
        private Renderer[] renderers;
        private float nextRepaint;

        /// <summary>Turns the halo off for this item (halo disabled, or the item type gets none).</summary>
        internal void Off()
        {
            // Only hides things; the duplicate, the light and the cached colors are kept so a
            // later Configure can reuse them.
            active = false;
            if (copy != null) copy.SetActive(false);
            if (glow != null) glow.enabled = false;
        }

        /// <summary>
        /// Can run again on the same pickup: the duplicate and the light are built only if absent,
        /// and all per-spawn state is reset further down.
        /// </summary>
        internal void Configure(Pickup p)
        {
            pickup = p;
            active = true;
            tier = Rarity.TierOf(p.ItemSO, p.inventoryData);
            color = Rarity.ColorOf(tier);
            strength = Plugin.HaloStrength.Value;
            if (tier == 0) strength *= Plugin.HaloGrayStrength.Value; // gray items' tall halo only
            tierLevel = TierLevel(tier, color);

            // The duplicate is parented to this item and copies the source's local placement, so
            // it sits where the game's effect would.
            if (copy == null && p.effectAnimator != null)
            {
                var fx = p.effectAnimator.transform;
                copy = Object.Instantiate(fx.gameObject, transform);
                copy.name = "SulfurQoL_RarityHalo";
                copy.transform.localPosition = fx.localPosition;
                copy.transform.localRotation = fx.localRotation;
                anim = copy.GetComponent<Animator>();
                renderers = copy.GetComponentsInChildren<Renderer>(true);
                foreach (var sr in copy.GetComponentsInChildren<SpriteRenderer>(true))
                    sprites.Add((sr, sr.color));
                foreach (var ps in copy.GetComponentsInChildren<ParticleSystem>(true))
                    particles.Add((ps, ps.main.startColor));
            }

            if (copy != null)
            {
                var s = p.ItemSO.inventorySize;
                // Width follows the item's inventory width: an item 3 wide at Scale 1 gives 1.5,
                // and items 0 or 1 wide both give 0.5. Height keeps the effect's own y scale, but
                // never below 1.
                float flat = Mathf.Max(1f, s.x) / 2f * Plugin.HaloScale.Value;
                var baseScale = p.effectAnimator != null ? p.effectAnimator.transform.localScale : Vector3.one;
                copy.transform.localScale = new Vector3(flat, Mathf.Max(baseScale.y, 1f) * Plugin.HaloScale.Value, flat);

                // Start from a clean state: drop the cached colors and property blocks, and put
                // the sprites back to their original colors.
                lastMat.Clear();
                lastSprite.Clear();
                if (renderers != null)
                    foreach (var r in renderers)
                        if (r != null) r.SetPropertyBlock(null);
                foreach (var srp in sprites)
                    if (srp.Item1 != null) srp.Item1.color = srp.Item2;

                copy.SetActive(true);
                if (anim != null)
                {
                    // Restart the landing sequence for this tier.
                    anim.enabled = true;
                    anim.speed = 1f;
                    // Rebind resets the animator's pose and parameters, so the tier and Land flags
                    // set next start from scratch.
                    anim.Rebind();
                    anim.SetInteger("QualityID", tier);
                    anim.SetBool("Land", true);
                    // Land clip for the matching tier, keeping the stock answer if it's missing.
                    int hash = LandState(anim, Rarity.Names[tier]);
                    // With no tier-specific state found, the animator plays whatever its QualityID
                    // and Land parameters select.
                    if (hash != 0) anim.Play(hash, 0, 0f);
                    // A zero-length update applies the first pose at once, so the Paint call below
                    // sees the clip's starting colors.
                    anim.Update(0f);
                }
                Paint();
            }

            // A small point light under the item keeps each tier readable from a distance; off for
            // the two lowest tiers. The intensity steps up with rarity.
            if (Plugin.HaloLight.Value && tier >= 2)
            {
                if (glow == null)
                {
                    var go = new GameObject("SulfurQoL_RarityLight");
                    // Parented without keeping its world position, so the light sits 0.35 above
                    // the item's origin.
                    go.transform.SetParent(transform, false);
                    go.transform.localPosition = new Vector3(0f, 0.35f, 0f);
                    glow = go.AddComponent<Light>();
                    glow.type = LightType.Point;
                    glow.shadows = LightShadows.None;
                }
                glow.color = color;
                // Tier 2 gets a third of the setting, tier 3 two thirds and tier 4 all of it: at
                // the default 0.9 that is 0.3, 0.6 and 0.9.
                glow.intensity = Plugin.HaloLightIntensity.Value * (tier - 1) / 3f;
                glow.range = Plugin.HaloLightRange.Value;
                glow.enabled = true;
            }
            else if (glow != null)
            {
                glow.enabled = false;
            }

            spawnTime = Time.time;
            // Restarts the clock. Because landed is false, the next LateUpdate stamps landTime,
            // and because frozen is false, painting resumes every frame.
            landTime = -1f;
            landed = false;
            frozen = false;
            ModPlugin.InfoOnce("halo:" + p.ItemSO.name,
                "Ground halo: " + p.ItemSO.name + " = " + Rarity.Names[tier] + ".");
        }

        private void LateUpdate()
        {
            // Does nothing before the first Configure, or once the pickup or the duplicate has
            // been destroyed.
            if (!active || pickup == null || copy == null) return;
            if (!Plugin.HaloEnabled.Value)
            {
                // toggled off mid-game
                Off();
                active = true; // keep watching in case it's turned on again
                return;
            }
            // Turned on again after a toggle off: the copy and its light show as on a new spawn.
            if (!copy.activeSelf) Configure(pickup);
            // The game's own halo is hidden; only our copy should show.
            if (pickup.effectAnimator != null && pickup.effectAnimator.gameObject.activeSelf)
                pickup.effectAnimator.gameObject.SetActive(false);

            if (frozen)
            {
                // Re-apply every quarter second in case something changed the colors.
                if (Time.time >= nextRepaint)
                {
                    nextRepaint = Time.time + 0.25f;
                    // Errors in the periodic repaint are swallowed, so a frozen halo does not log
                    // every quarter second.
                    try { Paint(); } catch { }
                }
                return;
            }
            try
            {
                // The settle clock starts at the first LateUpdate after SetupAndSpawn.
                if (!landed) { landed = true; landTime = Time.time; }
                Paint();
                if (landed && anim != null && anim.enabled)
                {
                    // Settle at whichever comes first: the chosen moment in the landing clip, or
                    // three seconds past that moment in any case.
                    float freeze = Plugin.HaloFreezeSeconds.Value;
                    // With the default 1.5 s, the halo freezes when the landing clip's elapsed
                    // time reaches 1.5 s. If that never happens, for example during a transition
                    // or when the current clip's name lacks Land_, it freezes 4.5 s after the
                    // first LateUpdate.
                    bool settle = Time.time - landTime >= freeze + 3f;
                    if (!anim.IsInTransition(0))
                    {
                        var infos = anim.GetCurrentAnimatorClipInfo(0);
                        if (infos.Length > 0 && infos[0].clip != null && infos[0].clip.name.IndexOf("Land_",
                                StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            var st = anim.GetCurrentAnimatorStateInfo(0);
                            // normalizedTime times length gives the seconds spent in the state,
                            // counting repeats if the clip loops.
                            if (st.normalizedTime * st.length >= freeze) settle = true;
                        }
                    }
                    if (settle)
                    {
                        anim.enabled = false; // halts wherever it is
                        frozen = true;
                    }
                }
                else if (landed && anim == null)
                {
                    // Without an animator there is nothing to halt, so the halo freezes after its
                    // first paint.
                    frozen = true;
                }
            }
            catch (Exception e)
            {
                ModPlugin.WarnOnce("Halo update failed", e);
                // Freezing on error leaves the per-frame path, so a persistent failure is not
                // retried every frame.
                frozen = true;
            }
        }

        // Per-tier brightness (0-1).
        private float tierLevel = 1f;

        /// <summary>
        /// Each pass derives the target from the element's source color, never from its own earlier
        /// output. Sprites take their alpha factor from FloorBrightness, and the other elements
        /// from PillarBrightness; both are scaled by the tier level.
        /// </summary>
        private void Paint()
        {
            // The given color's brightness in the tier color, with scaled rgb and alpha.
            Color Recolor(Color source, float rgbScale, float alphaScale)
            {
                // Example: source (0.5, 1, 0.5, 0.5), tier color (0, 0.4, 1), rgbScale 1 and
                // alphaScale 1.44 give (0, 0.4, 1, 0.72).
                float strongest = Mathf.Max(source.r, Mathf.Max(source.g, source.b));
                return new Color(color.r * strongest * rgbScale,
                                 color.g * strongest * rgbScale,
                                 color.b * strongest * rgbScale,
                                 Mathf.Clamp01(source.a * alphaScale));
            }

            float halo = Mathf.Clamp01(strength);
            float floor = Plugin.HaloFloor.Value;
            foreach (var srp in sprites)
            {
                var sr = srp.Item1;
                if (sr == null) continue;
                var cur = sr.color;
                // Example: a sprite authored at alpha 0.5, with FloorBrightness 1.6 and tier level
                // 0.9, is written at alpha 0.72. On the next pass the live 0.72 matches the stored
                // output, so 0.5 is used again and the sprite stays at 0.72 instead of climbing to
                // 1.
                var intended = lastSprite.TryGetValue(sr, out var last) && Same(cur, last.Item1) ? last.Item2 : cur;
                var rgb = Recolor(intended, 1f, floor * tierLevel);
                sr.color = rgb;
                lastSprite[sr] = (rgb, intended);
            }
            foreach (var pp in particles)
            {
                var ps = pp.Item1;
                var orig = pp.Item2;
                if (ps == null) continue;
                var pr = ps.GetComponent<ParticleSystemRenderer>();
                // Particle renderers are switched off, and emission is stopped and cleared, on
                // every pass, so the duplicate's particles never show; their start colors are
                // still kept in the tier color.
                if (pr != null && pr.enabled) pr.enabled = false;
                if (ps.isEmitting) ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = ps.main;
                if (orig.mode == ParticleSystemGradientMode.TwoColors)
                    main.startColor = new ParticleSystem.MinMaxGradient(
                        Recolor(orig.colorMin, 1f, halo * tierLevel), Recolor(orig.colorMax, 1f, halo * tierLevel));
                else
                {
                    // Gradient and curve modes hold no single color, so white is used. The result
                    // is the plain tier color, with alpha equal to halo times tier level.
                    var src = orig.mode == ParticleSystemGradientMode.Color ? orig.color : Color.white;
                    main.startColor = new ParticleSystem.MinMaxGradient(Recolor(src, 1f, halo * tierLevel));
                }
            }

            if (renderers == null) return;
            foreach (var r in renderers)
            {
                // Sprites and particle renderers are handled above, so only the remaining
                // renderers get per-property overrides here.
                if (r == null || r is SpriteRenderer || r is ParticleSystemRenderer) continue;
                var mat = r.sharedMaterial;
                if (mat == null || mat.shader == null) continue;
                // mpb is one static block shared by every halo. Within this loop body it is loaded
                // from the renderer, overwritten, written back and cleared.
                r.GetPropertyBlock(mpb);
                var shader = mat.shader;
                int count = shader.GetPropertyCount();
                for (int i = 0; i < count; i++)
                {
                    if (shader.GetPropertyType(i) != UnityEngine.Rendering.ShaderPropertyType.Color) continue;
                    int id = shader.GetPropertyNameId(i);
                    Color cur = mpb.HasColor(id) ? mpb.GetColor(id) : mat.GetColor(id);
                    var key = (r, id);
                    Color intended = lastMat.TryGetValue(key, out var saved) && Same(cur, saved.Item1) ? saved.Item2 : cur;
                    // The RGB scale runs from 0.89 at tier level 0.45 up to 1 at tier level 1, so
                    // low tiers lose little hue brightness while their alpha falls with halo times
                    // tier level.
                    Color rgb = Recolor(intended, 0.8f + 0.2f * tierLevel, halo * tierLevel);
                    mpb.SetColor(id, rgb);
                    lastMat[key] = (rgb, intended);
                }
                r.SetPropertyBlock(mpb);
                mpb.Clear();
            }
        }

        private static readonly MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        private static readonly Dictionary<string, int> stateCache = new Dictionary<string, int>();

        // Hash of the landing state for the given tier, looked up with and without the layer
        // prefix; 0 if neither exists. Cached per tier name.
        private static int LandState(Animator a, string tierName)
        {
            // Results, including 0, are cached by tier name in a static dictionary shared by all
            // halos, so HasState is asked only for the first item of each tier.
            if (stateCache.TryGetValue(tierName, out var hit)) return hit;
            int h = 0;
            foreach (string path in new[] { "Base Layer.PickupFXLand_" + tierName, "PickupFXLand_" + tierName })
            {
                int id = Animator.StringToHash(path);
                if (a.HasState(0, id)) { h = id; break; }
            }
            stateCache[tierName] = h;
            ModPlugin.InfoOnce("halo-state:" + tierName, "Ground halo: landing state for " + tierName +
                " " + (h != 0 ? "found" : "NOT found, using the game's own sequence") + ".");
            return h;
        }

        // Brightness per tier, 0-1: built-in defaults, overridden by the comma-separated setting.
        private static float TierLevel(int tier, Color c)
        {
            // Defaults for tiers 0 to 4; a tier outside that range takes the nearest end's
            // default. Example: the setting 0.3,,0.8 gives tier 0 the value 0.3, tier 1 its
            // default 0.55 (the empty part fails to parse), tier 2 the value 0.8, and tier 3 its
            // default 0.9 (the list is too short).
            float def = new[] { 0.45f, 0.55f, 0.9f, 0.9f, 1f }[Mathf.Clamp(tier, 0, 4)];
            try
            {
                var parts = (Plugin.HaloTierBrightness.Value ?? "").Split(',');
                // InvariantCulture means decimals must use a dot whatever the system locale. Any
                // exception is swallowed and the default kept, and the result is clamped, so 1.5
                // becomes 1.
                if (tier < parts.Length && float.TryParse(parts[tier].Trim(),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) def = v;
            }
            catch { }
            return Mathf.Clamp01(def);
        }

        /// <summary>
        /// A tolerant comparison, 0.0001 per channel, used to recognize a color that Paint wrote
        /// itself.
        /// </summary>
        private static bool Same(Color a, Color b) =>
            Mathf.Abs(a.r - b.r) < 0.0001f && Mathf.Abs(a.g - b.g) < 0.0001f &&
            Mathf.Abs(a.b - b.b) < 0.0001f && Mathf.Abs(a.a - b.a) < 0.0001f;
    }
}
