// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): objects, components, renderers and
// UI types kept in memory, nothing drawn; Engine.Frame plays one frame for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        public Object()
        {
            live.Add(this);
        }

        public virtual string name { get; set; } = "";

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);

        public static bool operator !=(Object x, Object y) => !(x == y);

        private static bool Dead(Object obj) => obj is null || obj.destroyed;

        /// <summary>
        /// The object is destroyed at once here, while Unity delays destruction until after the
        /// current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
                foreach (Component component in go.components.ToList()) Destroy(component);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                (component as MonoBehaviour)?.Send("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is one scene and it is never unloaded.
        }

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            // Only Awake is sent here; Unity also calls OnEnable right away and Start before the
            // first Update, which this stub never sends.
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// includeInactive is ignored because nothing here is ever inactive; Unity skips inactive
        /// children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.Below().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class MonoBehaviour : Component
    {
        // Calls a message method such as Awake or Update, private or not, as the engine does.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        internal IEnumerable<Transform> children => live.OfType<Transform>().Where(t => ReferenceEquals(t.parent, this));

        internal IEnumerable<Transform> Below() => children.SelectMany(child => child.Below()).Prepend(this);

        /// <summary>
        /// worldPositionStays is ignored because nothing has a position here; Unity keeps the world
        /// position when it is true.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays) => this.parent = parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    public class Renderer : Component
    {
        private readonly Dictionary<int, Dictionary<string, object>> blocks = new Dictionary<int, Dictionary<string, object>>();

        public Material[] sharedMaterials { get; set; } = new Material[0];

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) =>
            properties.values = blocks.TryGetValue(materialIndex, out var stored) ? new Dictionary<string, object>(stored) : new Dictionary<string, object>();

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) blocks.Remove(materialIndex);
            else blocks[materialIndex] = new Dictionary<string, object>(properties.values);
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => values[name] = value;

        public void SetTexture(string name, Texture value) => values[name] = value;

        public Color GetColor(string name) => values.TryGetValue(name, out object value) ? (Color)value : default;

        public Texture GetTexture(string name) => values.GetValueOrDefault(name) as Texture;
    }

    public class Material : Object
    {
        private readonly string[] shaderProperties;
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // Stands in for a shader: the names of the properties it declares.
        public Material(params string[] shaderProperties)
        {
            this.shaderProperties = shaderProperties;
        }

        public bool HasProperty(string name) => shaderProperties.Contains(name);

        public Color GetColor(string name) => colors.GetValueOrDefault(name);

        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D();
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);

        public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public record struct Color32(byte r, byte g, byte b, byte a);

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only None and the letters exist, numbered from 1 upward, whereas Unity's KeyCode.A is
        /// 97; parsing by name works the same.
        /// </summary>
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyUp(KeyCode key) => heldBefore.Contains(key) && !held.Contains(key);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts = true, interactable = true;
    }

    // The host's side of the engine: one frame of the player loop.
    public static class Engine
    {
        public static void Frame(float deltaTime, params KeyCode[] held)
        {
            Time.deltaTime = deltaTime;
            Input.heldBefore = Input.held;
            Input.held = new HashSet<KeyCode>(held);
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour != null) behaviour.Send("Update");
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
    }
}
