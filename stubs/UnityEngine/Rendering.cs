/*
 * Engine stand-in (UnityEngine, UnityEngine.Rendering): renderers, materials, shaders and their
 * per-renderer property blocks, particle systems and lights, as plain state. Nothing is drawn
 * and no particle is simulated; what a renderer would show can be read back from that state.
 */
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
}

namespace UnityEngine
{
    /// <summary>A shader here is only its list of properties.</summary>
    public class Shader : Object
    {
        private readonly (string name, ShaderPropertyType type)[] properties;

        /// <summary>Stand-in only: a shader that declares these properties.</summary>
        public Shader(string name, params (string, ShaderPropertyType)[] properties)
        {
            this.name = name;
            this.properties = properties;
        }

        public static int PropertyToID(string name) => Animator.StringToHash(name);

        public int GetPropertyCount() => properties.Length;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;
        public int GetPropertyNameId(int propertyIndex) => PropertyToID(properties[propertyIndex].name);
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }

        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : default;
        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public bool HasColor(int nameID) => colors.ContainsKey(nameID);
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : default;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void Clear() => colors.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (KeyValuePair<int, Color> kv in other.colors) colors[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>Copies this renderer's own block into properties (empty when it has none).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block != null) properties.CopyFrom(block);
        }

        /// <summary>Keeps a copy of properties; null clears the renderer's block.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = null;
            if (properties == null) return;
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        internal override Component Clone()
        {
            var copy = (Renderer)base.Clone();
            copy.SetPropertyBlock(block);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public bool isEmitting { get; private set; }

        /// <summary>Writes through to this system, as the engine's module does.</summary>
        public MainModule main => new MainModule(this);

        /// <summary>
        /// Unlike Unity, where withChildren also starts or stops the child particle systems, Play
        /// and Stop here change only this system's isEmitting flag.
        /// </summary>
        public void Play(bool withChildren = true) => isEmitting = true;
        /// <summary>
        /// The stopBehavior argument is ignored: in Unity, StopEmittingAndClear also removes the
        /// live particles, and this stub has none to remove.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => isEmitting = false;

        /// <summary>No particles are simulated here, so there are none to remove.</summary>
        public void Clear(bool withChildren = true) { }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor
            {
                get => system.startColor;
                set => system.startColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
        }
    }

    public enum LightType { Spot, Directional, Point }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public LightShadows shadows { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
    }
}
