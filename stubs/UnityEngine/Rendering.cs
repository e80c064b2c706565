// Stand-in for Unity's rendering and physics parts: they hold what the game sets and give it back; nothing is drawn or collides.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        // Shaders are blank placeholders, one per name.
        public static Shader Find(string name)
        {
            // Any name gives a blank shader, cached per name, whereas Unity returns null for a
            // shader it cannot find.
            if (!shaders.TryGetValue(name, out Shader s) || !s) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object { }
    public class RenderTexture : Texture { }

    public class Material : Object
    {
        int queue = -1;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader; color = source.color; mainTexture = source.mainTexture; queue = source.queue;
            props = new Dictionary<string, object>(source.props);
        }
        internal Material() { color = Color.white; }

        public Shader shader { get; set; }
        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        // Geometry queue unless the game set one.
        public int renderQueue { get { return queue < 0 ? 2000 : queue; } set { queue = value; } }
        public void SetInt(string propertyName, int value) { props[propertyName] = value; }
        public void SetColor(string propertyName, Color value) { props[propertyName] = value; if (propertyName == "_Color") color = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows = true, receiveShadows = true;
        Material shared;
        [NonSerialized] bool own;

        public Material sharedMaterial { get { return shared; } set { shared = value; own = false; } }
        // The first use gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (!own && shared) { shared = new Material(shared) { name = shared.name + " (Instance)" }; own = true; }
                return shared;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>
        /// A zero-size box at the transform's position, whereas Unity gives the world-space box
        /// around the rendered mesh.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }
    public class SpriteRenderer : Renderer { }

    public class Mesh : Object
    {
        public int[] triangles { get; set; } = new int[0];
        public void MarkDynamic() { dynamic = true; }
        internal bool dynamic;
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] bool own;

        public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
        public Mesh mesh
        {
            get
            {
                if (!own) { shared = shared ? (Mesh)shared.Copy() : new Mesh { name = "Mesh" }; own = true; }
                return shared;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
    }

    public class Animator : Behaviour { }

    public class Collider : Component
    {
        public bool enabled = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }
    public class MeshCollider : Collider { }
}
