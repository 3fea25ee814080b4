// Stand-in for the Unity engine's camera, renderers and assets (Camera, SpriteRenderer, Material,
// CanvasRenderer, Texture2D, Sprite, TextAsset); they hold values only, nothing is drawn (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An orthographic camera 10 world units wide, centred at 0.</summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The first active, enabled camera in the scene.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in EngineHost.ObjectsSnapshot())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (var c in go.ComponentsSnapshot())
                        if (c is Camera cam && cam.enabledValue && !cam.destroyed) return cam;
                }
                return null;
            }
        }

        /// <summary>Viewport (0..1) to world: x * 10 - 5, y * 10 - 5; z unchanged.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return new Vector3(position.x * 10f - 5f, position.y * 10f - 5f, position.z);
        }
    }

    public class Renderer : Component
    {
        Material ownMaterial;

        /// <summary>This renderer's own material (created on first use).</summary>
        public Material material
        {
            get
            {
                if (ReferenceEquals(ownMaterial, null)) ownMaterial = new Material();
                return ownMaterial;
            }
            set { ownMaterial = value; }
        }

        internal override void OnCloned()
        {
            if (!ReferenceEquals(ownMaterial, null)) ownMaterial = new Material(ownMaterial);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Named float properties and a colour.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
            lock (source.floats) floats = new Dictionary<string, float>(source.floats);
            name = source.name;
        }

        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value)
        {
            lock (floats) floats[name] = value;
        }

        /// <summary>0 for a property never set.</summary>
        public float GetFloat(string name)
        {
            lock (floats) return floats.TryGetValue(name, out var v) ? v : 0f;
        }

    }

    /// <summary>The alpha of a UI element.</summary>
    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;

        public void SetAlpha(float alpha)
        {
            this.alpha = alpha;
        }

        public float GetAlpha()
        {
            return alpha;
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
    }

    /// <summary>The text of a resource file.</summary>
    public sealed class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }
}
