// Stand-in for UnityEngine's lights, sound, renderers, particles, materials and graphics device
// query. Nothing is drawn or played: each keeps the state that the game would render.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Light : Behaviour { }

    public class AudioSource : Behaviour
    {
        public bool loop { get; set; }
        public bool mute { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = [];

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        private bool _lightsEnabled;

        public LightsModule lights => new(this);

        /// <summary>A view on the system: setting enabled on a copy writes through, as in Unity.</summary>
        public readonly struct LightsModule
        {
            private readonly ParticleSystem _system;

            internal LightsModule(ParticleSystem system) => _system = system;

            public bool enabled { get => _system._lightsEnabled; set => _system._lightsEnabled = value; }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader, whatever the name; Unity's Shader.Find returns null for a
        /// shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        private readonly HashSet<string> _keywords;
        private readonly Dictionary<string, Color> _colors;

        public Material(Shader shader)
        {
            this.shader = shader;
            _keywords = new();
            _colors = new();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _keywords = new(source._keywords);
            _colors = new(source._colors);
        }

        public Shader shader { get; set; }

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
        /// <summary>
        /// True only once SetColor has stored the property on this material; in Unity it is true
        /// whenever the shader declares it.
        /// </summary>
        public bool HasProperty(string property) => _colors.ContainsKey(property);
        public void SetColor(string property, Color color) => _colors[property] = color;
        public Color GetColor(string property) => _colors.TryGetValue(property, out var color) ? color : default;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color black => new(0f, 0f, 0f);
        public float maxColorComponent => Math.Max(r, Math.Max(g, b));
    }

    public static class SystemInfo
    {
        /// <summary>Null when the process runs with -nographics, as on a dedicated server.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType =>
            Environment.GetCommandLineArgs().Contains("-nographics") ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Vulkan }
}
