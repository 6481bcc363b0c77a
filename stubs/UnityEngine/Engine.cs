// A stand-in for the Unity engine's player loop, input, physics, assets, scenes and plain components.
// Engine.Frame, Input.Press/Release, Resources.Add and SceneManager.Add are the host's controls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Runs one frame: Awake for new behaviours, Start before their first Update, Update,
        /// OnDrawGizmos, then the coroutines that are due; destruction takes effect at its end.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Gizmos.Lines.Clear();
            Debug.Lines.Clear();
            var behaviours = Scene.Find(typeof(MonoBehaviour), true).Cast<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Scene.Send(b, "Awake");
            }
            foreach (var b in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                Scene.Send(b, "Start");
            }
            foreach (var b in behaviours) Scene.Send(b, "Update");
            foreach (var b in behaviours) Scene.Send(b, "OnDrawGizmos");
            foreach (var c in Scene.coroutines.ToList().Where(c => c.Due && c.owner.gameObject.activeInHierarchy)) c.Step();
            foreach (var g in Scene.pendingDestroy.ToList()) Scene.Kill(g);
            Scene.pendingDestroy.Clear();
            Input.EndFrame();
        }
    }

    public static class Time
    {
        /// <summary>Never 0, also before the first frame.</summary>
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        static readonly bool[] held = new bool[3], released = new bool[3];
        public static Vector3 mousePosition;
        public static bool GetMouseButton(int button) => held[button];
        /// <summary>True for the one frame after the button is released.</summary>
        public static bool GetMouseButtonUp(int button) => released[button];
        public static void Press(int button) => held[button] = true;
        public static void Release(int button)
        {
            held[button] = false;
            released[button] = true;
        }
        internal static void EndFrame() => Array.Clear(released);
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Hits the boxes of active objects with a MeshFilter and an enabled Renderer on the masked
        /// layers; rays point straight down, so the highest top face under the origin is nearest.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            var best = float.MaxValue;
            foreach (MeshFilter f in Object.FindObjectsOfType(typeof(MeshFilter)))
            {
                var r = f.GetComponent<Renderer>();
                if (r == null || !r.enabled || (layerMask & (1 << f.gameObject.layer)) == 0) continue;
                var m = f.transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint(f.sharedMesh.bounds.center), m.MultiplyVector(f.sharedMesh.bounds.size));
                var distance = ray.origin.y - b.max.y;
                if (Math.Abs(ray.origin.x - b.center.x) > Math.Abs(b.extents.x) || Math.Abs(ray.origin.z - b.center.z) > Math.Abs(b.extents.z)
                    || distance < 0 || distance > maxDistance || distance >= best) continue;
                best = distance;
                hitInfo = new RaycastHit { point = new Vector3(ray.origin.x, b.max.y, ray.origin.z), transform = f.transform };
            }
            return best < float.MaxValue;
        }
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Land", "Building", "WaterLand" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public class Camera : Behaviour
    {
        public static Camera main => (Object.FindObjectsOfType(typeof(Camera)) as Camera[]).FirstOrDefault(c => c.tag == "MainCamera");

        /// <summary>The camera looks straight down: screen point (x, y) is a ray down at world (x, z).</summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, transform.position.y, position.y), new Vector3(0, -1, 0));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Registers an asset under a path; a game object leaves the scene and becomes a prefab.</summary>
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject g) Scene.Tree(g).ToList().ForEach(o => Scene.objects.Remove(o));
        }

        public static T Load<T>(string path) where T : Object => assets.GetValueOrDefault(path) as T;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = path.TrimEnd('/') + "/";
            return assets.Where(a => a.Key.StartsWith(folder)).Select(a => a.Value).OfType<T>().ToArray();
        }
    }

    public static class Debug
    {
        public static readonly List<(Vector3, Vector3)> Lines = new List<(Vector3, Vector3)>();
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) => Lines.Add((start, end));
    }

    public static class Gizmos
    {
        /// <summary>The lines drawn in this frame.</summary>
        public static readonly List<(Vector3, Vector3)> Lines = new List<(Vector3, Vector3)>();
        public static void DrawLine(Vector3 from, Vector3 to) => Lines.Add((from, to));
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }

    public class Texture2D : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { public Bounds bounds; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class Renderer : Component { public bool enabled = true; }
    public class SpriteRenderer : Renderer { public Sprite sprite; }
    public class Light : Behaviour { public float intensity = 1; }
    public class Canvas : Behaviour { }

    public class Animator : Behaviour
    {
        /// <summary>Bools, floats and triggers as they were last set.</summary>
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetTrigger(string name) => Parameters[name] = true;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public FontStyle fontStyle;
        public int fontSize;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>The scene has no UI graphics to hit.</summary>
        public void Raycast(EventSystems.PointerEventData eventData, List<EventSystems.RaycastResult> resultAppendList) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
    public struct RaycastResult { }

    public class PointerEventData
    {
        public Vector2 position, pressPosition;
        public PointerEventData(EventSystem eventSystem) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>Registers the code that builds a scene.</summary>
        public static void Add(string sceneName, Action build) => builders[sceneName] = build;

        /// <summary>Destroys the scene's objects and builds the named scene.</summary>
        public static void LoadScene(string sceneName)
        {
            Scene.objects.Where(g => g.transform.parent == null).ToList().ForEach(Scene.Kill);
            Scene.pendingDestroy.Clear();
            builders[sceneName]();
        }
    }
}
