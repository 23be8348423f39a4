// Stands in for the engine's renderers, materials, sprites and camera: nothing is drawn, but the
// state scripts set is kept, and the orthographic camera maps screen pixels to world units.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
        public Material material;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        internal override bool IsEnabled { get { return on; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> positions = new List<Vector3>();
        public float startWidth, endWidth;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount { get { return positions.Count; } }

        public void SetVertexCount(int count)
        {
            while (positions.Count < count) positions.Add(Vector3.zero);
            if (positions.Count > count) positions.RemoveRange(count, positions.Count - count);
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name. Unity returns null when no shader by
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        /// <summary>Half the view height in world units; with screen height H one pixel is 2 * size / H units.</summary>
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Active<Camera>()) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        /// <summary>
        /// The camera here is always orthographic and its rotation is ignored. Unity cameras are
        /// perspective unless orthographic is set, and they map points through their full
        /// transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }
}
