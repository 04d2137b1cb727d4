// Stand-in for the Unity engine (UnityEngine), which can't be had here. Not an engine: a plain,
// headless stand-in with only the members that the scripts, AudioControl, the start and the tests
// call, so that the game's own rules run on it. Engine is the host's part: scenes, keys, frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public enum KeyCode { LeftArrow, RightArrow, UpArrow, Space, Z, Escape }
    public enum AnimatorUpdateMode { Normal, UnscaledTime }

    public static class Engine {
        public static List<GameObject> scene = new List<GameObject>();
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static bool quit;
        internal static string next;
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<GameObject> seen = new HashSet<GameObject>();
        internal static HashSet<GameObject> dead = new HashSet<GameObject>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Press(KeyCode k) { pressed.Add(k); }
        public static void Release(KeyCode k) { released.Add(k); }

        /// <summary>Takes an object and its children out of the scene: a prefab for Instantiate.</summary>
        public static GameObject Prefab(GameObject o) {
            scene.RemoveAll(x => x.Under(o));
            return o;
        }

        internal static void Call(object target, string name, object arg = null) {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        /// <summary>One frame of 1/60 s: Start, Update, coroutines, animators, physics, views, then
        /// the destroyed objects go and a loaded level replaces the scene.</summary>
        public static void Frame() {
            (down, pressed, up, released) = (pressed, down, released, up);
            var live = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var b in live)
                if (!b.started && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            foreach (var b in live)
                if (b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var b in live)
                if (b.gameObject.activeInHierarchy) b.Tick();
            foreach (var a in Object.FindObjectsOfType<Animator>()) a.Tick();
            Physics();
            var cam = Camera.main;
            // OnBecameInvisible comes from a 2D box leaving the main camera's view here; in Unity
            // it is a renderer message, tied to every camera.
            foreach (var box in Object.FindObjectsOfType<BoxCollider2D>()) {
                if (cam.Sees(box)) seen.Add(box.gameObject);
                else if (seen.Remove(box.gameObject)) box.gameObject.SendMessage("OnBecameInvisible");
            }
            scene.RemoveAll(x => dead.Any(x.Under));
            dead.Clear();
            down.Clear();
            up.Clear();
            if (next != null) {
                scene.Clear();
                touching.Clear();
                seen.Clear();
                Application.loadedLevelName = next;
                next = null;
                scenes[Application.loadedLevelName]();
            }
        }

        static void Physics() {
            var boxes = Object.FindObjectsOfType<BoxCollider2D>();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (var box in boxes) {
                var body = box.gameObject.GetComponent<Rigidbody2D>();
                if (body == null) continue;
                var p = box.transform.position;
                float half = box.size.y / 2, bottom = p.y - half;
                body.velocity.y -= 9.81f * body.gravityScale * Time.deltaTime;
                p += (Vector3)(body.velocity * Time.deltaTime);
                foreach (var c in boxes) {
                    // A body rests on top of a solid collider that has no body of its own.
                    float top = c.transform.position.y + c.size.y / 2;
                    if (box.isTrigger || c.isTrigger || c.gameObject.GetComponent<Rigidbody2D>() != null
                        || Mathf.Abs(p.x - c.transform.position.x) >= (box.size.x + c.size.x) / 2
                        || bottom < top - 0.01f || p.y - half > top) continue;
                    p.y = top + half;
                    body.velocity.y = 0;
                    now.Add((box, c));
                }
                box.transform.position = p;
                // Trigger messages fire here for any two overlapping colliders; in Unity, at least
                // one of the two needs a Rigidbody2D.
                foreach (var c in boxes)
                    if (c != box && (box.isTrigger || c.isTrigger) && !now.Contains((c, box))
                        && Mathf.Abs(p.x - c.transform.position.x) < (box.size.x + c.size.x) / 2
                        && Mathf.Abs(p.y - c.transform.position.y) < (box.size.y + c.size.y) / 2)
                        now.Add((box, c));
            }
            foreach (var (a, b) in now) {
                if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
                if (a.isTrigger || b.isTrigger) {
                    a.gameObject.SendMessage("OnTriggerEnter2D", b);
                    b.gameObject.SendMessage("OnTriggerEnter2D", a);
                } else {
                    // Only the first of the pair gets OnCollisionEnter2D, and no exit or stay
                    // messages are sent; Unity sends collision enter to both objects.
                    a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
                }
            }
            touching = now;
        }
    }

    public class Object {
        public string name;

        /// <summary>A deep copy that joins the scene; fields that point into the original's
        /// hierarchy point into the copy.</summary>
        public static GameObject Instantiate(GameObject original) {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object v && map.TryGetValue(v, out var w)) f.SetValue(c, w);
            Engine.scene.AddRange(map.Values.OfType<GameObject>());
            foreach (var m in map.Values.OfType<MonoBehaviour>().ToList())
                if (m.gameObject.activeInHierarchy) Engine.Call(m, "Awake");
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            var copy = Instantiate(original);
            copy.transform.position = position;
            // Only the turn about y is kept; Unity applies the full rotation.
            copy.transform.eulerAngles = new Vector3(0, rotation.yaw, 0);
            return copy;
        }

        static GameObject Copy(GameObject o, Dictionary<Object, Object> map) {
            var copy = new GameObject(o.name, false) { tag = o.tag, layer = o.layer, active = o.active };
            map[o] = copy;
            foreach (var k in o.components) {
                var c = k.Clone();
                c.gameObject = copy;
                copy.components.Add(c);
                map[k] = c;
            }
            foreach (var child in o.transform.children) {
                var t = Copy(child.gameObject, map).transform;
                t._parent = copy.transform;
                copy.transform.children.Add(t);
            }
            return copy;
        }

        /// <summary>
        /// The object leaves the scene at the end of the frame without OnDestroy, which Unity would
        /// call on its scripts.
        /// </summary>
        public static void Destroy(GameObject o) { Engine.dead.Add(o); }

        public static T[] FindObjectsOfType<T>() where T : Component {
            return Engine.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool join) {
            this.name = name;
            if (!join) return;
            components.Add(new Transform { gameObject = this });
            Engine.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { active = value; }
        internal bool Under(GameObject o) => this == o || transform.parent != null && transform.parent.gameObject.Under(o);

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() {
            var c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy && Engine.scene.Contains(this)) Engine.Call(c, "Awake");
            return c;
        }

        /// <summary>Calls the named method, private ones too, on each script of the object.</summary>
        public void SendMessage(string methodName, object value = null) {
            // When no script has the method, nothing happens; Unity's SendMessage by default logs
            // an error for a message with no receiver.
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, methodName, value);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component {
        class Routine { internal string name; internal IEnumerator it; internal float wait; }
        internal bool started;
        List<Routine> routines = new List<Routine>();

        internal override Component Clone() {
            var m = (MonoBehaviour)base.Clone();
            m.started = false;
            m.routines = new List<Routine>();
            return m;
        }

        public void StartCoroutine(IEnumerator routine) { Step(new Routine { it = routine }); }
        public void Invoke(string methodName, float time) { Step(new Routine { name = methodName, it = Later(methodName, time) }); }
        public void CancelInvoke(string methodName) { routines.RemoveAll(r => r.name == methodName); }

        IEnumerator Later(string methodName, float time) {
            yield return new WaitForSeconds(time);
            Engine.Call(this, methodName);
        }

        void Step(Routine r) {
            routines.Remove(r);
            if (!r.it.MoveNext()) return;
            r.wait = (r.it.Current as WaitForSeconds)?.seconds ?? 0;
            routines.Add(r);
        }

        internal void Tick() {
            foreach (var r in routines.ToList())
                if (routines.Contains(r) && (r.wait -= Time.deltaTime) <= 0) Step(r);
        }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Position and a turn about y of 0 or 180 degrees. A child keeps its offset from its
    /// parent, mirrored in x while the parent is turned.</summary>
    public class Transform : Component {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        float yaw;

        internal override Component Clone() {
            var t = (Transform)base.Clone();
            t._parent = null;
            t.children = new List<Transform>();
            return t;
        }

        float worldYaw => (_parent == null ? 0 : _parent.worldYaw) + yaw;
        float facing => MathF.Cos(worldYaw * MathF.PI / 180);
        public Vector3 right => new Vector3(facing, 0, 0);
        public Quaternion rotation => new Quaternion { yaw = worldYaw };

        public Transform parent {
            get => _parent;
            set {
                var p = position;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = p;
            }
        }

        public Vector3 position {
            get {
                if (_parent == null) return localPosition;
                var p = _parent.position;
                return new Vector3(p.x + localPosition.x * _parent.facing, p.y + localPosition.y, p.z + localPosition.z);
            }
            set {
                if (_parent == null) { localPosition = value; return; }
                var p = _parent.position;
                localPosition = new Vector3((value.x - p.x) * _parent.facing, value.y - p.y, value.z - p.z);
            }
        }

        public Vector3 eulerAngles {
            get => new Vector3(0, (worldYaw % 360 + 360) % 360, 0);
            set => yaw = value.y - (_parent == null ? 0 : _parent.worldYaw);
        }

        public void Translate(Vector3 v) { position += new Vector3(v.x * facing, v.y, v.z); }
    }

    public struct Quaternion {
        internal float yaw;
        public static Quaternion identity => default;
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) { var d = a - b; return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public static class Mathf {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random {
        static System.Random random = new System.Random();
        public static void InitState(int seed) { random = new System.Random(seed); }
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    /// <summary>Each frame is 1/60 s of unscaled time.</summary>
    public static class Time {
        public static float timeScale = 1;
        public static float unscaledDeltaTime => 1 / 60f;
        public static float deltaTime => unscaledDeltaTime * timeScale;
        /// <summary>
        /// smoothDeltaTime equals deltaTime here; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
    }

    public static class Input {
        public static bool GetKeyDown(KeyCode key) => Engine.down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Engine.up.Contains(key);
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>An orthographic camera on a 1280 by 720 screen.</summary>
    public class Camera : Component {
        public float orthographicSize = 5;
        float pixels => 360 / orthographicSize;

        public static Camera main => Engine.scene.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 p) {
            var c = transform.position;
            return new Vector3((p.x - c.x) * pixels + 640, (p.y - c.y) * pixels + 360, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) {
            var c = transform.position;
            return new Vector3((p.x - 640) / pixels + c.x, (p.y - 360) / pixels + c.y, p.z + c.z);
        }

        internal bool Sees(BoxCollider2D box) {
            Vector3 p = box.transform.position, c = transform.position;
            return Mathf.Abs(p.x - c.x) < 640 / pixels + box.size.x / 2 && Mathf.Abs(p.y - c.y) < 360 / pixels + box.size.y / 2;
        }
    }

    public class AnimationEvent { public float time; public string functionName; }
    public class AnimationClip : Object { public AnimationEvent[] events; }
    public class RuntimeAnimatorController { public AnimationClip[] animationClips; }

    public struct AnimatorStateInfo {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    /// <summary>Plays one clip at a time and sends each of its events as a message when the clip's
    /// time passes it.</summary>
    public class Animator : Component {
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorUpdateMode updateMode;
        string state;
        float time;
        int plays;

        public void Play(string stateName, int layer, float normalizedTime) {
            state = stateName;
            // normalizedTime is taken as seconds here, whereas in Unity it is a fraction of the
            // clip's length; the layer argument is ignored.
            time = normalizedTime;
            plays++;
        }

        // The stand-in has no blend trees for a parameter to drive.
        public void SetFloat(string name, float value) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = state };

        internal void Tick() {
            float from = time;
            time += updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == state);
            int play = plays;
            foreach (var e in clip?.events ?? new AnimationEvent[0])
                if (e.time > from && e.time <= time && play == plays) gameObject.SendMessage(e.functionName);
        }
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity;
        public float gravityScale = 1;
    }

    public class Collider2D : Component { public bool isTrigger; }
    public class BoxCollider2D : Collider2D { public Vector2 size = new Vector2(1, 1); }
    public class Collision2D { public GameObject gameObject; }

    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 point;
        internal float distance;
    }

    public struct LayerMask {
        /// <summary>
        /// All 32 names start null here, whereas in Unity the built-in layers, such as Default at
        /// 0, are named.
        /// </summary>
        public static string[] names = new string[32];
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics2D {
        static IEnumerable<BoxCollider2D> On(int mask) => Object.FindObjectsOfType<BoxCollider2D>().Where(c => (mask >> c.gameObject.layer & 1) == 1);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            float length = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y);
            var d = direction * (1 / length);
            var hits = new List<RaycastHit2D>();
            foreach (var c in On(layerMask)) {
                float from = 0, to = distance;
                var p = c.transform.position;
                if (Slab(origin.x, d.x, p.x, c.size.x / 2, ref from, ref to) && Slab(origin.y, d.y, p.y, c.size.y / 2, ref from, ref to))
                    hits.Add(new RaycastHit2D { collider = c, point = new Vector2(origin.x + d.x * from, origin.y + d.y * from), distance = from });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        static bool Slab(float o, float d, float centre, float half, ref float from, ref float to) {
            if (d == 0) return Math.Abs(o - centre) <= half;
            float a = (centre - half - o) / d, b = (centre + half - o) / d;
            from = Math.Max(from, Math.Min(a, b));
            to = Math.Min(to, Math.Max(a, b));
            return from <= to;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            On(layerMask).Where(c => {
                var p = c.transform.position;
                float x = Math.Max(Math.Abs(point.x - p.x) - c.size.x / 2, 0), y = Math.Max(Math.Abs(point.y - p.y) - c.size.y / 2, 0);
                return x * x + y * y <= radius * radius;
            }).ToArray();
    }

    public static class PlayerPrefs {
        static Dictionary<string, int> ints = new Dictionary<string, int>();
        /// <summary>
        /// Values live only in memory for the run; Unity saves them to disk.
        /// </summary>
        public static void SetInt(string key, int value) { ints[key] = value; }
        public static int GetInt(string key) => ints.GetValueOrDefault(key);
    }

    public class TextAsset : Object { public string text; }

    public static class Resources {
        public static Object Load(string path) {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
        }
    }

    public static class Application {
        public static string loadedLevelName;
        public static void LoadLevel(string name) { Debug.Log("load " + name); Engine.next = name; }
        /// <summary>
        /// Only logs the link; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("open " + url); }
        public static void Quit() { Debug.Log("quit"); Engine.quit = true; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component {
        /// <summary>
        /// Only logs the clip's name; Unity plays its sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { Debug.Log("sound " + clip.name); }
    }
}

namespace UnityEngine.UI {
    // Only so that the scripts' "using UnityEngine.UI;" compiles: they use none of Unity's UI.
}
