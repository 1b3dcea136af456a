/*
 * Game stand-in (PerfectRandom.Sulfur.Core, .Items): the asset loader with its item database,
 * item definitions and the items and save data that hold them. Plain data; the host (the example
 * or a test) fills the database as the game's loading would.
 */
using System.Collections.Generic;
using PerfectRandom.Sulfur.Core.Items;
using UnityEngine;

namespace PerfectRandom.Sulfur.Core
{
    /// <summary>Instance is the last one of T that woke up.</summary>
    public class StaticInstance<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() => Instance = this as T;
    }

    public class AsyncAssetLoading : StaticInstance<AsyncAssetLoading>
    {
        public ItemDatabase itemDatabase = new ItemDatabase();
    }
}

namespace PerfectRandom.Sulfur.Core.Items
{
    public class ItemDatabase
    {
        private readonly List<ItemDefinition> items = new List<ItemDefinition>();

        /// <summary>The loaded definitions; loading adds to this list.</summary>
        public List<ItemDefinition> GetRawList() => items;
    }

    public enum ItemQuality { Common, Uncommon, Rare, Epic, Legendary }

    public enum ItemType { none, Weapon, Armor, Attachment, Consumable, Valuable }

    public class ItemDefinition : ScriptableObject
    {
        /// <summary>What an ItemId points at.</summary>
        public int id;
        public int basePrice;
        public ItemQuality itemQuality;
        public bool deprecated;
        public bool automaticPickup;
        public bool automaticConsume;
        public Vector2Int inventorySize = new Vector2Int(1, 1);

        public ItemType LootType { get; set; }
    }

    public class CurrencySO : ItemDefinition { }

    public class EnchantmentDefinition : ScriptableObject
    {
        public ItemDefinition ItemThatAppliedThis;
    }

    public class InventoryItem
    {
        public ItemDefinition itemDefinition;
        public List<ItemDefinition> attachments = new List<ItemDefinition>();
        public List<EnchantmentDefinition> enchantments = new List<EnchantmentDefinition>();
    }

    /// <summary>An item as saved: what is fitted to it, by id.</summary>
    public class InventoryData
    {
        public List<ItemId> attachmentIds = new List<ItemId>();
        public List<ItemId> enchantmentIds = new List<ItemId>();
    }

    public struct ItemId
    {
        public int value;

        public ItemId(int value) { this.value = value; }

        public bool IsValid => value > 0;

        /// <summary>The definition with this id in the loaded database, or null.</summary>
        public ItemDefinition GetAsset()
        {
            int v = value;
            return StaticInstance<AsyncAssetLoading>.Instance?.itemDatabase.GetRawList().Find(d => d.id == v);
        }
    }
}
