// Stand-in for the Unity engine (UnityEngine): renderers, colliders and 2D physics, cameras, audio,
// animation and JsonUtility. Nothing is drawn; what the scripts read back is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        Material mat;
        public Material material { get => mat ?? (mat = new Material()); set => mat = value; }
    }
    public class MeshRenderer : Renderer { }
    public class Material : Object { public Color color = Color.white; }
    public class CanvasRenderer : Component { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        /// <summary>
        /// Only BoxCollider2D overrides this, so every other collider type never overlaps anything
        /// in this stub.
        /// </summary>
        internal virtual bool Overlaps(Vector2 p, float r) => false;
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool Overlaps(Vector2 p, float r)
        {
            var s = transform.lossyScale;
            // The box stays axis-aligned: position and lossy scale are used but rotation is not,
            // unlike Unity, which rotates the box with its transform.
            Vector2 c = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            float hx = Math.Abs(size.x * s.x) / 2, hy = Math.Abs(size.y * s.y) / 2;
            float dx = Math.Max(Math.Abs(p.x - c.x) - hx, 0), dy = Math.Max(Math.Abs(p.y - c.y) - hy, 0);
            return dx * dx + dy * dy <= r * r;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        static IEnumerable<Collider2D> Hits(Vector2 p, float r, int mask) =>
            Engine.Find<Collider2D>(false).Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && c.Overlaps(p, r));
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => Hits(point, 0, layerMask).LastOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, DefaultRaycastLayers);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => Hits(point, radius, layerMask).ToArray();
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        float? aspectSet;

        public static Camera main => Engine.Find<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
        public float aspect { get => aspectSet ?? (pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight); set => aspectSet = value; }

        float HalfHeight(float dist) => orthographic ? orthographicSize : dist * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float hh = HalfHeight(s.z), hw = hh * aspect;
            float nx = s.x / pixelWidth * 2 - 1, ny = s.y / pixelHeight * 2 - 1;
            return transform.position + transform.rotation * new Vector3(nx * hw, ny * hh, s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float hh = HalfHeight(l.z), hw = hh * aspect;
            return new Vector3((l.x / hw + 1) / 2 * pixelWidth, (l.y / hh + 1) / 2 * pixelHeight, l.z);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        /// <summary>
        /// isPlaying stays true until Stop is called, whereas Unity clears it when a non-looping
        /// clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; Engine.Print($"[speaker] {gameObject.name} plays {clip?.name ?? "nothing"} (volume {volume:0.##})"); }
        public void PlayOneShot(AudioClip c) => Engine.Print($"[speaker] {gameObject.name} plays {c?.name ?? "nothing"} once (volume {volume:0.##})");
        public void Stop() { if (isPlaying) Engine.Print($"[speaker] {gameObject.name} stops {clip?.name}"); isPlaying = false; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 0.5f;
        public static AnimationClip Blank(string name) => new AnimationClip { name = name };
    }
    public struct Keyframe { public float time, value; public Keyframe(float t, float v) { time = t; value = v; } }
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        /// <summary>
        /// Each segment eases with SmoothStep and keys carry no tangents. This matches Unity for
        /// EaseInOut's flat ends, but not for curves whose keys have other slopes.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    float u = (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return Mathf.SmoothStep(keys[i - 1].value, keys[i].value, u);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly List<int> triggers = new List<int>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        string state = "Idle";
        float stateTime;

        public static int StringToHash(string name)
        {
            // These ids are not the values Unity's Animator.StringToHash gives for the same names.
            unchecked { int h = 17; foreach (char c in name) h = h * 31 + c; names[h] = name; return h; }
        }
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { triggers.Add(id); state = names.TryGetValue(id, out var n) ? n : state; stateTime = Time.time; }
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void SetBool(string name, bool v) => bools[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => bools[id] = v;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
        public void Rebind() { bools.Clear(); triggers.Clear(); state = "Idle"; stateTime = Time.time; }
        /// <summary>
        /// This does nothing, whereas Unity's Animator.Update advances the animation by dt.
        /// </summary>
        public void Update(float dt) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { state = state, normalizedTime = (Time.time - stateTime) / 1f };
    }
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public static class JsonUtility
    {
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (var k = t; k != null && k != typeof(object); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), true) && Serializable(f.FieldType))
                            list.Add(f);
                return list;
            }
            static bool Serializable(Type t)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.Namespace == "UnityEngine") return t.IsValueType;
                return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition && !typeof(System.Collections.IDictionary).IsAssignableFrom(t);
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };
        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
