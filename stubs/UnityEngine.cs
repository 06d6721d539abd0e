// Stand-in for the Unity engine's UnityEngine namespace (Unity cannot run here).
// Only the members the project calls; the host in example/ drives Time, Input and Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    public string name;
    internal bool destroyed;

    public static T Instantiate<T>(T original) where T : Object {
      if (original is GameObject go) {
        return (T)(Object)go.Clone(null);
      }
      // Only GameObjects can be instantiated here, while Unity also clones components and assets.
      throw new NotSupportedException("Instantiate: only GameObjects");
    }

    /// <summary>
    /// Destruction happens at once here, while Unity delays it until after the current frame's
    /// Update.
    /// </summary>
    public static void Destroy(Object obj) {
      if (obj is GameObject go) {
        go.DestroyTree();
      } else if (obj is Component c) {
        c.gameObject.components.Remove(c);
      }
    }
  }

  public class GameObject : Object {
    /// <summary>Every live GameObject, in order of creation (the scene).</summary>
    public static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    public readonly RectTransform transform;
    bool active = true;

    public GameObject(string name = "GameObject") {
      this.name = name;
      transform = new RectTransform { gameObject = this };
      all.Add(this);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only sets the flag here, while Unity also calls OnEnable or OnDisable on the components.
    /// </summary>
    public void SetActive(bool value) { active = value; }

    public T GetComponent<T>() where T : class {
      if (transform is T t) {
        return t;
      }
      foreach (Component c in components) {
        if (c is T found) {
          return found;
        }
      }
      return null;
    }

    public IEnumerable<T> GetComponents<T>() where T : class {
      foreach (Component c in components.ToArray()) {
        if (c is T found) {
          yield return found;
        }
      }
    }

    public T AddComponent<T>() where T : Component, new() {
      T c = new T();
      Attach(c);
      // Only Awake is invoked here, while Unity also calls OnEnable, and calls Start before the
      // component's first Update.
      c.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
      return c;
    }

    void Attach(Component c) {
      c.gameObject = this;
      c.name = name;
      components.Add(c);
    }

    /// <summary>
    /// Matches inactive objects too, unlike Unity, which finds only active ones.
    /// </summary>
    public static GameObject Find(string name) {
      return all.Find(g => g.name == name);
    }

    internal GameObject Clone(Transform parent) {
      GameObject clone = new GameObject(name + "(Clone)");
      clone.active = active;
      clone.transform.localPosition = transform.localPosition;
      clone.transform.sizeDelta = transform.sizeDelta;
      if (parent != null) {
        clone.transform.SetParent(parent);
      }
      foreach (Component c in components) {
        clone.Attach(c.Copy());
      }
      foreach (Transform child in transform.children) {
        child.gameObject.Clone(clone.transform);
      }
      return clone;
    }

    internal void DestroyTree() {
      foreach (Transform child in transform.children.ToArray()) {
        child.gameObject.DestroyTree();
      }
      transform.SetParent(null);
      destroyed = true;
      active = false;
      all.Remove(this);
    }
  }

  public class Component : Object {
    public GameObject gameObject;
    public RectTransform transform => gameObject.transform;
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    internal virtual Component Copy() => (Component)MemberwiseClone();
  }

  public class Behaviour : Component {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour {
  }

  public class Transform : Component {
    public Transform parent;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;

    public Vector3 position {
      // Parent rotation and scale are ignored here, while Unity applies both when mapping a local
      // position to a world position.
      get => parent == null ? localPosition : parent.position + localPosition;
      set => localPosition = parent == null ? value : value - parent.position;
    }

    /// <summary>
    /// Keeps localPosition, so the world position moves with the new parent, while Unity's
    /// SetParent keeps the world position by default.
    /// </summary>
    public void SetParent(Transform p) {
      parent?.children.Remove(this);
      parent = p;
      p?.children.Add(this);
    }
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta;
  }

  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public override string ToString() => "(" + x + ", " + y + ")";
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// Compares exactly here, while Unity's == treats vectors as equal when they differ by a tiny
    /// amount.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && v == this;
    public override int GetHashCode() => (x, y, z).GetHashCode();
    public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color red => new Color(1, 0, 0);
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
  }

  public enum FilterMode { Point, Bilinear }
  public enum TextureWrapMode { Repeat, Clamp }

  public class Texture2D : Object {
    public int width, height;
    public FilterMode filterMode;
    public TextureWrapMode wrapMode;
    public Texture2D(int width, int height) { this.width = width; this.height = height; }

    /// <summary>The size read from the PNG's header (IHDR); null if the bytes are no PNG.</summary>
    public static Texture2D FromPng(byte[] png) {
      if (png == null || png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') {
        return null;
      }
      return new Texture2D(png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
    }
  }

  public class Sprite : Object {
    public Rect rect;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
      // The texture, pivot and pixels per unit are dropped here, while Unity's sprite keeps them.
      return new Sprite { rect = rect };
    }
    internal static Sprite FromFile(string path) {
      Texture2D t = Texture2D.FromPng(File.ReadAllBytes(path));
      return t == null ? null : new Sprite { name = Path.GetFileNameWithoutExtension(path), rect = new Rect(0, 0, t.width, t.height) };
    }
  }

  public class TextAsset : Object {
    public byte[] bytes;
    public string text => System.Text.Encoding.UTF8.GetString(bytes);
  }

  public class SpriteRenderer : Behaviour {
    public Sprite sprite;
    public Color color = Color.white;
  }

  public class Canvas : Behaviour {
  }

  public static class SleepTimeout {
    public const int NeverSleep = -1;
  }

  public static class Screen {
    public static int width = 800;
    public static int height = 600;
    public static int sleepTimeout;
  }

  public static class Time {
    public static float time;
    public static float deltaTime;
    public static float realtimeSinceStartup;
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Debug {
    public static void Log(object message) {
      Application.Emit("" + message, "", LogType.Log);
    }
    public static void LogException(Exception e) {
      Application.Emit(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    }
  }

  public static class Random {
    static System.Random rnd = new System.Random();
    public static void InitState(int seed) { rnd = new System.Random(seed); }
    public static int Range(int min, int max) => max <= min ? min : rnd.Next(min, max);
  }

  public static class PlayerPrefs {
    static readonly Dictionary<string, string> values = new Dictionary<string, string>();
    /// <summary>
    /// Nothing writes to values, so every key gives defaultValue, while Unity returns the stored
    /// preferences.
    /// </summary>
    public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string v) ? v : defaultValue;
  }

  public static class Application {
    public static string persistentDataPath = ".";
    /// <summary>The game's Assets folder.</summary>
    public static string dataPath = "Assets";
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    public static event Action quitting;

    internal static void Emit(string message, string stackTrace, LogType type) {
      Console.WriteLine(type == LogType.Log ? message : "[" + type + "] " + message);
      logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public static void OpenURL(string url) {
      Debug.Log("OpenURL: " + url);
    }

    /// <summary>Called by the host when the program ends.</summary>
    public static void Quit() {
      // Only raises quitting here, while Unity's Quit also ends the player.
      quitting?.Invoke();
    }
  }

  public static class Resources {
    public static T Load<T>(string path) where T : Object {
      string basePath = Path.Combine(Application.dataPath, "Resources", path);
      if (typeof(T) == typeof(TextAsset)) {
        foreach (string ext in new[] { ".txt", ".bytes" }) {
          if (File.Exists(basePath + ext)) {
            return new TextAsset { name = path, bytes = File.ReadAllBytes(basePath + ext) } as T;
          }
        }
      } else if (typeof(T) == typeof(Sprite) && File.Exists(basePath + ".png")) {
        return Sprite.FromFile(basePath + ".png") as T;
      }
      return null;
    }

    public static T[] LoadAll<T>(string path) where T : Object {
      string dir = Path.Combine(Application.dataPath, "Resources", path);
      List<T> list = new List<T>();
      if (typeof(T) == typeof(Sprite) && Directory.Exists(dir)) {
        string[] files = Directory.GetFiles(dir, "*.png");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string f in files) {
          list.Add(Sprite.FromFile(f) as T);
        }
      }
      return list.ToArray();
    }
  }

  public enum KeyCode { None, Escape, UpArrow, DownArrow }

  /// <summary>Mouse, wheel and keys, set by the host each frame.</summary>
  public static class Input {
    public static Vector3 mousePosition;
    public static Vector2 mouseScrollDelta;
    public static bool mouseButton, mouseButtonDown, mouseButtonUp;
    public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
    public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    /// <summary>
    /// Only button 0 is reported here, while Unity also reports the right and middle buttons.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseButtonDown;
    public static bool GetMouseButtonUp(int button) => button == 0 && mouseButtonUp;
    public static bool GetKey(KeyCode key) => keys.Contains(key);
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
  }
}

namespace UnityEngine.Profiling {
  public static class Profiler {
    public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    public static long GetTotalUnusedReservedMemoryLong() => GC.GetGCMemoryInfo().FragmentedBytes;
    public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
  }
}
