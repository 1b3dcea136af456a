/*
 * Game stand-in (PerfectRandom.Sulfur.Core.World): an item lying on the ground with the game's
 * landing halo, and a chest with its glow. Each does the game's part of the methods that the
 * plug-in patches, as plain state on stand-in engine objects.
 */
using System;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core.Items;
using UnityEngine;
using UnityEngine.Rendering;

namespace PerfectRandom.Sulfur.Core.World
{
    public class Pickup : MonoBehaviour
    {
        public ItemDefinition ItemSO;
        public InventoryData inventoryData;
        public Animator effectAnimator;

        /// <summary>Sets the item, makes the landing halo once, shows it and starts its landing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupAndSpawn(ItemDefinition item, InventoryData data)
        {
            ItemSO = item;
            inventoryData = data;
            if (effectAnimator == null) effectAnimator = MakeHalo();
            effectAnimator.gameObject.SetActive(true);
            effectAnimator.Rebind();
            effectAnimator.Play(Animator.StringToHash("PickupFXLand_" + item.itemQuality), 0, 0f);
        }

        private Animator MakeHalo()
        {
            GameObject fx = Spawn.Child(transform, "PickupFX_Halo");
            var anim = fx.AddComponent<Animator>();
            anim.AddState("Idle", new AnimationClip { name = "Idle", length = 1f });
            foreach (string tier in Enum.GetNames(typeof(ItemQuality)))
                anim.AddState("PickupFXLand_" + tier, new AnimationClip { name = "Land_" + tier, length = 10f });

            Spawn.Child(fx.transform, "FloorCircle").AddComponent<SpriteRenderer>().color = new Color(1f, 0.95f, 0.8f, 0.5f);

            var pillar = Spawn.Child(fx.transform, "Pillar").AddComponent<MeshRenderer>();
            pillar.sharedMaterial = new Material(new Shader("FX/Pillar",
                ("_TintColor", ShaderPropertyType.Color), ("_RimColor", ShaderPropertyType.Color), ("_Softness", ShaderPropertyType.Float)));
            pillar.sharedMaterial.SetColor("_TintColor", new Color(1f, 0.9f, 0.6f, 0.8f));
            pillar.sharedMaterial.SetColor("_RimColor", new Color(0.5f, 0.45f, 0.3f, 0.4f));

            GameObject sparks = Spawn.Child(fx.transform, "Sparks");
            sparks.AddComponent<ParticleSystemRenderer>();
            var ps = sparks.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 0.8f, 1f), new Color(1f, 0.85f, 0.5f, 0.6f));
            ps.Play();
            return anim;
        }
    }

    public class Container : MonoBehaviour
    {
        /// <summary>The game's own glow colour for an opened chest.</summary>
        internal static readonly Color GlowColor = new Color(1f, 0.8f, 0.45f, 0.9f);

        private ItemDefinition lootItem;
        private ParticleSystem particleSystem;
        private MeshRenderer volumetricLightRenderer;
        private bool opened;

        private void Awake()
        {
            particleSystem = Spawn.Child(transform, "Glow").AddComponent<ParticleSystem>();
            var main = particleSystem.main;
            main.startColor = new ParticleSystem.MinMaxGradient(GlowColor);
            volumetricLightRenderer = Spawn.Child(transform, "VolumetricLight").AddComponent<MeshRenderer>();
            var mat = new Material(new Shader("FX/VolumetricLight",
                ("_Color", ShaderPropertyType.Color), ("_EdgeColor", ShaderPropertyType.Color), ("_Density", ShaderPropertyType.Float)));
            mat.SetColor("_Color", GlowColor);
            mat.SetColor("_EdgeColor", Color.Lerp(GlowColor, Color.white, 0.5f));
            volumetricLightRenderer.sharedMaterial = mat;
        }

        /// <summary>Puts loot in the chest, as the game's loot roll would.</summary>
        public void SetLoot(ItemDefinition item) => lootItem = item;

        /// <summary>A chest that holds loot and is not open yet opens and glows; anything else fails.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnInteract()
        {
            if (lootItem == null || opened) return false;
            opened = true;
            particleSystem.Play();
            return true;
        }
    }

    /// <summary>Stand-in only: makes the child objects that the game's prefabs would hold.</summary>
    internal static class Spawn
    {
        internal static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
