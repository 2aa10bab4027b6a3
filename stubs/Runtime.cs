/*
 * Plain stand-in for the Unity engine: scenes (built by code that the host program registers under
 * each scene's name), resources read from a folder, and the parts that only keep state (audio,
 * particles, renderers, camera, cursor). Nothing is drawn or played.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new();
        private static Scene _active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers the code that builds what a scene holds.</summary>
        public static void Register(string name, Action build) => _builders[name] = build;
        public static Scene GetActiveScene() => _active;

        /// <summary>Deferred to the end of the frame, as in Unity: the old scene's objects go, except kept ones.</summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Engine.AtEndOfFrame(() => LoadNow(name, mode));

        public static void LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_builders.TryGetValue(name, out Action build))
                throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            if (mode == LoadSceneMode.Single) Engine.ClearScene();
            _active = new Scene { name = name };
            Engine.Loading = true;
            try { build(); }
            finally { Engine.Loading = false; }
            foreach (GameObject root in Engine.Live.Where(g => g.transform.parent == null).ToList()) Engine.Refresh(root);
            sceneLoaded?.Invoke(_active, mode);
        }
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Sprite : Object { }
    public class Material : Object { }
    /// <summary>A blank clip: it lasts one second.</summary>
    public class AudioClip : Object { public float length = 1f; }

    /// <summary>Reads the folder that the host program names: .txt files load as TextAsset, other files as blank placeholders.</summary>
    public static class Resources
    {
        public static string Root { get; set; } = "Assets/Resources";
        /// <summary>The asset import: given a prefab's path under the root, fills its blank placeholder with components.</summary>
        public static Action<string, GameObject> Import { get; set; }
        private static readonly Dictionary<string, Object> _loaded = new();

        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            return file == null ? null : LoadFile(file, typeof(T)) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }

        private static Object LoadFile(string file, Type type)
        {
            string key = file + "|" + type.Name;
            if (_loaded.TryGetValue(key, out Object found)) return found;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset = file.EndsWith(".txt") ? (type == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file)) : null)
                : type == typeof(GameObject) ? Imported(file, Engine.MakePrefab(new GameObject(name)))
                : type == typeof(TextAsset) ? null : (Object)Activator.CreateInstance(type, true);
            if (asset != null) asset.name = name;
            return _loaded[key] = asset;
        }

        private static GameObject Imported(string file, GameObject prefab)
        {
            Import?.Invoke(Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/'), prefab);
            return prefab;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        [NonSerialized] private float _endsAt = -1f;
        /// <summary>A source plays its clip's length from Play (for ever when it loops), and nothing without a clip.</summary>
        public bool isPlaying => Time.time < _endsAt;
        public void Play() => _endsAt = clip == null ? -1f : loop ? float.MaxValue : Time.time + clip.length;
        public void Stop() => _endsAt = -1f;
    }

    public class AudioListener : Behaviour { }

    public struct MinMaxCurve
    {
        public float constant;
        public static implicit operator MinMaxCurve(float value) => new() { constant = value };
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] private float _endsAt = -1f;
        /// <summary>A system plays on Awake unless told not to, and a play runs for the main module's duration (5 s unless set).</summary>
        public bool isPlaying => Time.time < _endsAt;
        public bool isStopped => !isPlaying;
        public void Play() => _endsAt = Time.time + main.duration;
        public void Stop() => _endsAt = -1f;
        private void Awake() { if (main.playOnAwake) Play(); }
        [NonSerialized] private MainModule _main;
        public MainModule main => _main ??= new MainModule();
        public ShapeModule shape;

        public class MainModule
        {
            public MinMaxCurve startLifetime { get; set; }
            public float duration { get; set; } = 5f;
            public bool playOnAwake { get; set; } = true;
            public MinMaxCurve startSpeed { get; set; }
        }
        [Serializable] public struct ShapeModule { public float radius; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>();
        private const float PixelsPerUnit = 100f;
        /// <summary>A plain projection without perspective: x and y in the camera's frame, z the depth.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x * PixelsPerUnit, local.y * PixelsPerUnit, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => transform.position + transform.rotation * new Vector3(s.x / PixelsPerUnit, s.y / PixelsPerUnit, s.z);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
