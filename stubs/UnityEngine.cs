// Stand-in for the Unity engine's core classes: objects, components, transforms, colours and a ray cast.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every object made, so that Resources can find them.
        static readonly List<Object> _live = new List<Object>();

        public Object() { _live.Add(this); }

        public virtual string name { get; set; } = "";

        /// <summary>
        /// This is true for any non-null reference. Unity also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject original works here. The copy keeps its name unchanged, and no
            // Awake runs on its components. Unity adds "(Clone)" to the name and wakes the copy.
            return (T)(Object)(original as GameObject).Clone(parent);
        }

        internal static T[] FindAll<T>() { return _live.OfType<T>().ToArray(); }

        internal Object Copy()
        {
            var o = (Object)MemberwiseClone();
            _live.Add(o);
            return o;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindAll<T>(); }
    }

    public class GameObject : Object
    {
        List<Component> _components = new List<Component>();
        bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // A RectTransform takes the Transform's place.
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components)
                if (t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value) { _active = value; }

        void Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
            if (c is Transform t) transform = t;
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs at once, even under an inactive parent. Unity waits until the object is
            // first active.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() { return _components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(includeInactive, found);
            return found.ToArray();
        }

        void Collect<T>(bool includeInactive, List<T> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(includeInactive, found);
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = (GameObject)Copy();
            copy._components = new List<Component>();
            // Each component is a member-wise copy, so reference fields, such as a Button's
            // onClick event, are shared with the original. Unity gives the copy its own data.
            foreach (Component c in _components) copy.Attach((Component)c.Copy());
            copy.transform.Reset();
            copy.transform.SetParent(parent, false);
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        List<Transform> _children = new List<Transform>();
        Vector3 _forward = new Vector3(0f, 0f, 1f);

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 forward { get { return _forward; } set { _forward = value.normalized; } }
        public Transform parent { get; private set; }
        internal IEnumerable<Transform> children { get { return _children.ToArray(); } }

        /// <summary>
        /// worldPositionStays is ignored, and positions never follow a parent. In Unity, moving a
        /// parent moves its children.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        // A clone starts with no parent and no children of its own.
        internal void Reset()
        {
            _children = new List<Transform>();
            parent = null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        // The size is sizeDelta plus the part of the parent's rect between the anchors.
        public Rect rect
        {
            get
            {
                Rect p = parent is RectTransform rt ? rt.rect : new Rect(0f, 0f, 0f, 0f);
                float w = sizeDelta.x + p.width * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + p.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public Vector3 normalized
        {
            get
            {
                float m = Mathf.Sqrt(Dot(this, this));
                return m > 0f ? new Vector3(x / m, y / m, z / m) : this;
            }
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
    }

    public static class ColorUtility
    {
        // #RGB, #RRGGBB, #RGBA or #RRGGBBAA.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            // Unity also accepts colour names such as "red". Here anything without a leading '#'
            // fails.
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !hex.All(Uri.IsHexDigit)) return false;
            if (hex.Length == 6) hex += "FF";
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        /// <summary>
        /// Math.Clamp throws when min exceeds max. Unity's Mathf.Clamp does not.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
    }

    public struct LayerMask
    {
        int _mask;

        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { _mask = mask }; }
    }

    // Stands in for a sphere collider around its object's position.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        // Every layer but Ignore Raycast (layer 2).
        public const int DefaultRaycastLayers = ~(1 << 2);

        // The nearest active collider on a layer in the mask that the ray meets within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float nearest = maxDistance;
            foreach (Collider c in Object.FindAll<Collider>())
            {
                if (!c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 oc = origin - c.transform.position;
                float b = Vector3.Dot(oc, d);
                float disc = b * b - Vector3.Dot(oc, oc) + c.radius * c.radius;
                if (disc < 0f) continue;
                float t = -b - Mathf.Sqrt(disc);
                // From inside a sphere the far exit point counts as a hit. Unity's ray cast
                // ignores a collider it starts inside.
                if (t < 0f) t = -b + Mathf.Sqrt(disc);
                if (t < 0f || t > nearest) continue;
                nearest = t;
                hitInfo.collider = c;
            }
            return hitInfo.collider != null;
        }
    }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        readonly int _width;
        readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }

        // There is no GPU to upload the pixels to.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }
}
