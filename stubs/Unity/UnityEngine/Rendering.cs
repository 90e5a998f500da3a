// Stand-in for Unity's rendering and audio types (Mesh, MeshFilter, Renderer, MeshRenderer, SpriteRenderer, Material, Sprite, TextMesh, TextAsset, Audio*): values kept, nothing drawn or played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal object Owner;
        Color[] cols = new Color[0];
        public Mesh() { name = ""; }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = value == null ? new Color[0] : (Color[])value.Clone(); }
        public void Clear() { cols = new Color[0]; }
        /// <summary>
        /// SetVertices, SetUVs and SetTriangles ignore their arguments in this stub, so a mesh
        /// keeps only its colors, while Unity stores the vertices, UVs and triangles in the mesh.
        /// </summary>
        public void SetVertices(List<Vector3> inVertices) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetTriangles(List<int> triangles, int submesh) { }
        internal Mesh Copy(object owner) => new Mesh { name = name + " Instance", cols = cols, Owner = owner };
    }

    public sealed class MeshFilter : Component
    {
        Mesh m;
        // Like Unity, reading mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get { if (m == null || !ReferenceEquals(m.Owner, this)) m = m == null ? new Mesh { Owner = this } : m.Copy(this); return m; }
            set => m = value;
        }
    }

    public class Renderer : Component
    {
        Material shared;
        public Material sharedMaterial { get => shared; set => shared = value; }
        // Like Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get { if (shared == null || !ReferenceEquals(shared.Owner, this)) { shared = shared == null ? new Material() : new Material(shared); shared.name += " (Instance)"; shared.Owner = this; } return shared; }
            set => shared = value;
        }
    }
    public class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { public Color color { get; set; } = Color.white; }

    public class Material : Object
    {
        internal object Owner;
        public Material() { name = ""; }
        public Material(Material source) { name = source?.name ?? ""; color = source?.color ?? Color.white; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Sprite : Object { public Sprite() { name = ""; } }

    public sealed class TextMesh : Component { public Color color { get; set; } = Color.white; }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
        public byte[] bytes => (byte[])data.Clone();
        public string text => Encoding.UTF8.GetString(data);
        public override string ToString() => text;
    }

    public sealed class AudioListener : Behaviour { public static float volume { get; set; } = 1; }
    public sealed class AudioClip : Object { public AudioClip() { name = ""; } }
    public sealed class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1;
        public void PlayOneShot(AudioClip clip) { }
    }
}
