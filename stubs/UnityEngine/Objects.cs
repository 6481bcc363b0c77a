// A stand-in for the Unity engine's objects: the scene, game objects and their components, the
// transform hierarchy, copies (Instantiate), destruction and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool dead;
        internal virtual bool Dead => dead;
        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Dead, bNull = b is null || b.Dead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only a game object is copied; any other object reaches Copy as null and throws, whereas
        /// Unity's Instantiate also clones components and assets.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Scene.Copy(original as GameObject);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // Only game objects are destroyed here; a component passed in stays in place, while
            // Unity removes it.
            if (obj is GameObject g) Scene.pendingDestroy.Add(g);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj is GameObject g) Scene.Kill(g);
        }

        /// <summary>Active scene objects only; the array has the asked element type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Scene.Find(type, true);
            var array = Array.CreateInstance(type, found.Count);
            for (var i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        internal IReadOnlyList<Component> Components => components;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Scene.objects.Add(this);
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth first.</summary>
        public T GetComponentInChildren<T>() where T : class
        {
            // Inactive children are searched too, unlike Unity, which by default returns only
            // components on active objects.
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>() where T : class
        {
            return GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
        }

        /// <summary>Calls the named method on every behaviour of this object, as a UI event does.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            var args = value == null ? new object[0] : new[] { value };
            foreach (var c in components.OfType<MonoBehaviour>().ToList())
            {
                // A behaviour without a matching method is skipped silently, while Unity by
                // default logs an error when nothing receives the message.
                c.Call(c.GetType().GetMethod(methodName, Scene.Flags, null, args.Select(a => a.GetType()).ToArray(), null), args);
            }
        }

        /// <summary>
        /// The name is compared whole, while Unity also reads a name containing a slash as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Scene.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal override bool Dead => owner == null || owner.dead;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag => owner.tag;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => owner.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() where T : class => owner.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent => parentTransform;
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = N.Matrix4x4.CreateScale(localScale.Num) * N.Matrix4x4.CreateFromQuaternion(localRotation.q) * N.Matrix4x4.CreateTranslation(localPosition.Num);
                return new Matrix4x4 { m = parentTransform == null ? m : m * parentTransform.localToWorldMatrix.m };
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint(localPosition);
            set
            {
                N.Matrix4x4.Invert(parentTransform?.localToWorldMatrix.m ?? N.Matrix4x4.Identity, out var inverse);
                localPosition = new Matrix4x4 { m = inverse }.MultiplyPoint(value);
            }
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 keptPosition = position;
            Quaternion keptRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are kept; Unity also adjusts localScale to keep the world
            // scale.
            if (!worldPositionStays) return;
            position = keptPosition;
            rotation = keptRotation;
        }

        /// <summary>Finds a descendant by a path of names such as "a/b/c".</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        /// <summary>Turns forward (+z) towards the target, keeping up; a target here leaves the rotation.</summary>
        public void LookAt(Vector3 target)
        {
            var d = (target - position).normalized;
            if (d.sqrMagnitude < 0.5f) return;
            rotation = new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll((float)Math.Atan2(d.x, d.z), -(float)Math.Asin(d.y), 0) };
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Scene.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            Scene.coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Scene.coroutines.Where(c => c.owner == this).ToList()) StopCoroutine(c);
        }

        public static void print(object message) => Debug.Log(message);

        /// <summary>Runs an engine message; an exception is logged and the game goes on, as in the engine.</summary>
        internal void Call(MethodInfo method, object[] args = null)
        {
            try
            {
                method?.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float until;
        internal int frame;
        internal bool done;

        internal bool Due => !done && frame < Time.frameCount && Time.time >= until - 1e-4f;

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds game time, an IEnumerator runs nested.</summary>
        internal void Step()
        {
            frame = Time.frameCount;
            until = 0;
            try
            {
                while (stack.Count > 0 && !done)
                {
                    var e = stack.Peek();
                    if (!e.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    if (e.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    // Any other yielded value, such as a Coroutine, resumes next frame here, while
                    // Unity waits for that coroutine to finish.
                    if (e.Current is WaitForSeconds wait) until = Time.time + wait.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            done = true;
            Scene.coroutines.Remove(this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The loaded scene, with the engine's work on it.</summary>
    static class Scene
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static List<Object> Find(Type type, bool activeOnly)
        {
            var found = new List<Object>();
            foreach (var g in objects.Where(g => !activeOnly || g.activeInHierarchy))
            {
                if (type.IsInstanceOfType(g)) found.Add(g);
                found.AddRange(g.Components.Where(type.IsInstanceOfType));
            }
            return found;
        }

        /// <summary>Removes the object and its children from the scene and ends their coroutines.</summary>
        internal static void Kill(GameObject g)
        {
            if (g.dead) return;
            g.transform.SetParent(null, false);
            foreach (var o in Tree(g).ToList())
            {
                // No OnDisable or OnDestroy is sent, unlike Unity.
                o.dead = true;
                objects.Remove(o);
                coroutines.RemoveAll(c => ReferenceEquals(c.owner.gameObject, o));
            }
        }

        internal static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject)));

        /// <summary>
        /// Copies an object with its children and components: public fields are copied, and references
        /// into the copied hierarchy point at the copies.
        /// </summary>
        internal static GameObject Copy(GameObject original)
        {
            var copies = new Dictionary<object, object>();
            var copy = CopyTree(original, null, copies);
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                // Only public fields are copied and lists end up shared, while Unity also copies
                // private fields marked SerializeField and gives the copy its own serialized
                // lists.
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    field.SetValue(pair.Value, Point(field.GetValue(pair.Key), copies));
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent, false);
            copies[original] = copy;
            foreach (var c in original.Components)
            {
                copies[c] = c is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (var child in original.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        static object Point(object value, Dictionary<object, object> copies)
        {
            if (value is Object o && copies.TryGetValue(o, out var copy)) return copy;
            if (value is not Array array) return value;
            var copied = (Array)array.Clone();
            for (var i = 0; i < array.Length; i++) copied.SetValue(Point(array.GetValue(i), copies), i);
            return copied;
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(MonoBehaviour b, string message)
        {
            if (b == null || !b.gameObject.activeInHierarchy) return;
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                messages[key] = method = b.GetType().GetMethod(message, Flags, null, Type.EmptyTypes, null);
            }
            // A Start or other message that returns IEnumerator is invoked but its body never
            // runs, while Unity runs it as a coroutine.
            b.Call(method);
        }
    }
}
