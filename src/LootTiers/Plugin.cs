/*
 * Entry point of the loot tiers mod. On load it sets up the shared base, binds the tier settings,
 * then binds the ground glow, inventory color and tooltip settings, applying each feature's hooks
 * right after its section is bound. All settings live in static ConfigEntry fields that the hooks
 * and components read while the game runs. Enabled, FloorBrightness and LookSecondsIntoLanding are
 * read as the halos update, so changes show at once. Scale, PillarBrightness, TierOpacity and the
 * light settings are read only when an item spawns, so they affect items spawned afterwards.
 */
using BepInEx;
using BepInEx.Configuration;
using SulfurMods.Common;

namespace SulfurMods.LootTiers
{
    /// <summary>
    /// Per-tier colors on loot: ground halo and light, chest glow, inventory slot color and
    /// the tier in the tooltip.
    /// </summary>
    [BepInPlugin("local.sulfur.loottiers", "Loot Tiers", "1.0.0")]
    public class Plugin : ModPlugin
    {
        /// <summary>
        /// Static so HaloPatches and RarityHalo can reach them without a plugin instance; they stay
        /// null until Awake binds them.
        /// </summary>
        internal static ConfigEntry<bool> HaloEnabled;
        internal static ConfigEntry<float> HaloFreezeSeconds;
        internal static ConfigEntry<float> HaloScale;
        internal static ConfigEntry<float> HaloStrength;
        internal static ConfigEntry<float> HaloGrayStrength;
        internal static ConfigEntry<float> HaloFloor;
        internal static ConfigEntry<string> HaloTierBrightness;
        internal static ConfigEntry<bool> HaloLight;
        internal static ConfigEntry<float> HaloLightIntensity;
        internal static ConfigEntry<float> HaloLightRange;

        internal static ConfigEntry<bool> TintEnabled;
        internal static ConfigEntry<bool> TooltipTierEnabled;
        internal static ConfigEntry<float> TintStrength;
        internal static ConfigEntry<float> TintOpacity;

        /// <summary>
        /// Each section's entries are bound before that feature's Apply call, so no hook registered
        /// here can read an entry that is still null.
        /// </summary>
        private void Awake()
        {
            Init("local.sulfur.loottiers");
            Rarity.Bind(Config);

            HaloEnabled = Config.Bind("2. Ground glow", "Enabled", true,
                "Show the game's loot halo, in the item's tier color, under every item on the ground (and in opened chests) until it is picked up. Money and auto-pickups get none.");
            // Clamped to 0-1 again in Paint. Together with the tier level it sets the alpha of the
            // halo's non-sprite renderers and of its particle start colors.
            HaloStrength = Config.Bind("2. Ground glow", "PillarBrightness", 0.75f,
                new ConfigDescription("How bright the tall halo is (1 = as bright as the game's own).",
                    new AcceptableValueRange<float>(0.05f, 1f)));
            // Multiplies sprite alpha together with the tier level, and the result is clamped to
            // 1, so values above 1 brighten faint sprites but never go past full opacity.
            HaloFloor = Config.Bind("2. Ground glow", "FloorBrightness", 1.6f,
                new ConfigDescription("How bright the colored circle on the floor is (1 = as the game's own).",
                    new AcceptableValueRange<float>(0.1f, 3f)));
            // Parsed by RarityHalo.TierLevel as up to five comma-separated numbers for tiers 0 to
            // 4, with a dot as the decimal mark. Missing or unparsable parts keep that tier's
            // built-in default, and values are clamped to 0-1.
            HaloTierBrightness = Config.Bind("2. Ground glow", "TierOpacity", "0.45,0.55,0.9,0.9,1",
                "How strong the gray, green, blue, purple and gold glows are (0-1). Gray and green are easy to spot but plain; gold is the strongest.");
            HaloGrayStrength = Config.Bind("2. Ground glow", "GrayPillarBrightness", 0.7f,
                new ConfigDescription("Gray items' tall halo, relative to the others (their floor circle stays bright).",
                    new AcceptableValueRange<float>(0f, 1f)));
            // The halo is held at this many seconds into its landing clip, or at this value plus 3
            // s after landing if the clip never reaches it.
            HaloFreezeSeconds = Config.Bind("2. Ground glow", "LookSecondsIntoLanding", 1.5f,
                new ConfigDescription("Which moment of the game's landing animation the halo is held at (it normally fades out by 10 s).",
                    new AcceptableValueRange<float>(0.1f, 9.5f)));
            HaloScale = Config.Bind("2. Ground glow", "Scale", 1f,
                new ConfigDescription("Size multiplier for the halo.",
                    new AcceptableValueRange<float>(0.25f, 4f)));
            // The light is added only for tiers 2 and up, with its intensity rising by tier.
            HaloLight = Config.Bind("2. Ground glow", "ColoredLight", true,
                "Add a small colored light under each item (not gray ones) so it stays visible from a distance.");
            HaloLightIntensity = Config.Bind("2. Ground glow", "TierLightIntensity", 0.9f,
                new ConfigDescription("Brightness of that light.", new AcceptableValueRange<float>(0f, 10f)));
            HaloLightRange = Config.Bind("2. Ground glow", "LightRange", 1.4f,
                new ConfigDescription("Radius of that light.", new AcceptableValueRange<float>(0.1f, 10f)));
            HaloPatches.Apply();

            TintEnabled = Config.Bind("3. Inventory color", "Enabled", true,
                "Color each item's slot background (backpack and gear slots) with its tier color, instead of the game's plain yellow.");
            TintStrength = Config.Bind("3. Inventory color", "ColorMix", 0.9f,
                new ConfigDescription("How much of the tier color replaces the game's yellow (0 = off, 1 = all of it).",
                    new AcceptableValueRange<float>(0f, 1f)));
            TintOpacity = Config.Bind("3. Inventory color", "Opacity", 0.2f,
                new ConfigDescription("How solid the slot color is (the game's yellow is about 0.12).",
                    new AcceptableValueRange<float>(0f, 1f)));
            TintPatches.Apply();

            TooltipTierEnabled = Config.Bind("4. Tooltip", "ShowTier", true,
                "Show the item's tier, in its color, next to its name in the item tooltip.");
            TooltipTier.Apply();

            Log.LogInfo("Loot Tiers loaded.");
        }
    }
}
