/*
 * Game stand-in (PerfectRandom.Sulfur.Core.UI.Inventory, .UI.ItemDescription): backpack and gear
 * slots that colour their background when they hold an item, and the item tooltip's two titles.
 * Their images and texts are made when the component is created, as the game's prefabs hold them.
 */
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PerfectRandom.Sulfur.Core.UI.Inventory
{
    public class GridSlot
    {
        public InventoryItem ItemInSlot { get; set; }
    }

    /// <summary>A backpack slot's look.</summary>
    public class GridSlotVisual : MonoBehaviour
    {
        internal static readonly Color OccupiedColor = new Color(1f, 0.92f, 0.016f, 0.12f); // the game's plain yellow
        internal static readonly Color EmptyColor = new Color(0f, 0f, 0f, 0.3f);

        private Image backgroundImage;
        private Color occupiedColor = OccupiedColor;
        private GridSlot gridSlot;

        private void Awake() => backgroundImage = Spawn.Child(transform, "Background").AddComponent<Image>();

        /// <summary>Shows this slot, as the game's inventory grid does.</summary>
        public void Bind(GridSlot slot) => gridSlot = slot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateColor() => backgroundImage.color = gridSlot?.ItemInSlot != null ? occupiedColor : EmptyColor;
    }

    /// <summary>A gear slot.</summary>
    public class PaperdollSlot : MonoBehaviour
    {
        private Image backgroundImage;
        private Color occupiedColor = GridSlotVisual.OccupiedColor;
        public InventoryItem itemInSlot;

        private void Awake() => backgroundImage = Spawn.Child(transform, "Background").AddComponent<Image>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateColor() => backgroundImage.color = itemInSlot != null ? occupiedColor : GridSlotVisual.EmptyColor;
    }
}

namespace PerfectRandom.Sulfur.Core.UI.ItemDescription
{
    /// <summary>The item tooltip.</summary>
    public class ItemDescription : MonoBehaviour
    {
        private TextMeshProUGUI titleTextShort;
        private TextMeshProUGUI titleTextFull;

        private void Awake()
        {
            titleTextShort = Spawn.Child(transform, "TitleShort").AddComponent<TextMeshProUGUI>();
            titleTextFull = Spawn.Child(transform, "TitleFull").AddComponent<TextMeshProUGUI>();
        }

        /// <summary>Writes the item's name into both titles.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(InventoryItem inventoryItem) => titleTextShort.text = titleTextFull.text = inventoryItem.itemDefinition.name;
    }
}
