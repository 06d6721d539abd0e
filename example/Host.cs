// The console host: plays Unity's part for the game and no more. It builds the scene from Main's fields,
// runs Awake and Start, then a frame loop (Time, Input, a single-threaded SynchronizationContext pumped
// every frame, Update of every MonoBehaviour) driven by commands read one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using JinjaW;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace JinjaWHost {
  /// <summary>Continuations posted by awaits run on the host's thread, once a frame.</summary>
  sealed class FrameContext : SynchronizationContext {
    /// <summary>
    /// Work posted from any thread waits here until the host thread pumps it.
    /// </summary>
    readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
    readonly SemaphoreSlim posted = new SemaphoreSlim(0);

    /// <summary>
    /// Never runs the callback inline: it is queued, and the semaphore wakes a Pump that is
    /// waiting.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) {
      queue.Enqueue((d, state));
      posted.Release();
    }

    /// <summary>
    /// Send runs the callback at once on the calling thread and skips the queue.
    /// </summary>
    public override void Send(SendOrPostCallback d, object state) => d(state);

    public void Pump(int waitMs) {
      if (queue.IsEmpty) {
        // Waits only when nothing is queued, and returns as soon as one Post arrives or time runs
        // out.
        posted.Wait(waitMs); // lets file and network I/O finish, as frames take time in Unity
      }
      // Keeps dequeuing until empty, so callbacks queued during this drain run in the same Pump.
      while (queue.TryDequeue(out var item)) {
        try {
          item.Item1(item.Item2);
        } catch (Exception e) {
          UnityEngine.Debug.LogException(e);
        }
      }
    }
  }

  public sealed class Host {
    /// <summary>
    /// Each frame adds 0.02 s to Time.time, so "frames 50" advances one game second.
    /// </summary>
    public const float FRAME_TIME = 0.02f;
    public readonly Main main;
    readonly FrameContext context = new FrameContext();
    /// <summary>
    /// The Main fields filled in the constructor, which ScreenText lists first.
    /// </summary>
    readonly List<FieldInfo> sceneFields = new List<FieldInfo>();
    /// <summary>
    /// The objects made for those fields, so ScreenText's second pass does not list them again.
    /// </summary>
    readonly HashSet<GameObject> sceneObjects = new HashSet<GameObject>();

    public Host(string saveDir, string assetsDir = null) {
      Directory.CreateDirectory(saveDir);
      Application.persistentDataPath = saveDir;
      Application.dataPath = assetsDir ?? FindAssets();
      Screen.width = 800;
      Screen.height = 600;
      // Installed before Main exists, so awaits in Start resume through Pump.
      SynchronizationContext.SetSynchronizationContext(context);
      main = new GameObject("Main").AddComponent<Main>();
      // Only Main's own public instance fields of type GameObject, Text or Canvas get an object.
      // Each object gets Text, Image and SpriteRenderer, so those lookups succeed.
      foreach (FieldInfo f in typeof(Main).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
        if (f.FieldType != typeof(GameObject) && f.FieldType != typeof(Text) && f.FieldType != typeof(Canvas)) {
          continue;
        }
        GameObject go = new GameObject(f.Name);
        sceneObjects.Add(go);
        go.AddComponent<Text>();
        go.AddComponent<Image>();
        go.AddComponent<SpriteRenderer>();
        if (!f.Name.EndsWith("TextPrefab")) { // a label prefab takes no clicks: they go to its parent
          go.AddComponent<Button>();
        }
        if (f.Name == "mainCamera") {
          go.AddComponent<PixelPerfectCamera>();
        } else if (f.Name == "mapNumberPlatePrefab") {
          go.AddComponent<MapNumberListener>();
        }
        // A GameObject field gets the object, a Text field its Text, and a Canvas field a newly
        // added Canvas.
        f.SetValue(main, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Text) ? go.GetComponent<Text>() : go.AddComponent<Canvas>());
        sceneFields.Add(f);
      }
      foreach (GameObject go in new[] { main.maxPanel, main.opLevelPanel, main.infoBtn, main.moveBtn, main.walkBtn, main.levelUpBtn }) {
        // With these parents, activeInHierarchy follows the parent, as ScreenText and Click rely
        // on.
        go.transform.SetParent(main.centerParts.transform); // the scene holds the operation parts in the center parts, as Main places them
      }
      // Each pair is parent then child, so the level-up button holds both icons.
      foreach (GameObject[] w in new[] { new[] { main.genePlate, main.geneBtn1 }, new[] { main.dailyPlate, main.dailyBtn }, new[] { main.absencePlate, main.absenceBtn1 }, new[] { main.messagePlate, main.messageBtn1 }, new[] { main.levelUpBtn, main.levelUpMaxIcon }, new[] { main.levelUpBtn, main.levelUpTypeIcon } }) {
        w[1].transform.SetParent(w[0].transform); // a window's button in its plate, the level-up icons in their button
      }
      Invoke(main, "Start");
      // A zero wait runs only what is already queued.
      context.Pump(0);
    }

    /// <summary>
    /// Looks for a folder holding Assets/Addressables in the base directory and each parent up to
    /// the root. If none has one, the relative "Assets" is returned.
    /// </summary>
    static string FindAssets() {
      for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir)) {
        if (Directory.Exists(Path.Combine(dir, "Assets", "Addressables"))) {
          return Path.Combine(dir, "Assets");
        }
      }
      return "Assets";
    }

    static object Invoke(object target, string method, params object[] args) {
      // With no such method, m is null and null is returned. An exception from the method is
      // logged and null is returned.
      MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      try {
        return m?.Invoke(target, args);
      } catch (TargetInvocationException e) {
        UnityEngine.Debug.LogException(e.InnerException);
        return null;
      }
    }

    /// <summary>One Unity frame: time, continuations, Update of every MonoBehaviour, then this frame's input is spent.</summary>
    public void Frame() {
      // Reset every frame so continuations from this frame post to this queue.
      SynchronizationContext.SetSynchronizationContext(context);
      Time.deltaTime = FRAME_TIME;
      Time.time += FRAME_TIME;
      Time.realtimeSinceStartup = Time.time;
      // Up to 2 ms waiting for I/O completions, then their continuations run before any Update.
      context.Pump(2);
      // A snapshot, so objects created during Update get their first Update next frame.
      foreach (GameObject go in GameObject.all.ToArray()) {
        if (!go.activeInHierarchy) {
          continue;
        }
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
          if (mb.enabled) {
            Invoke(mb, "Update");
          }
        }
      }
      // Continuations posted during Update run in the same frame.
      context.Pump(0);
      // Edge flags and keys last one frame, while the held button state Input.mouseButton stays.
      Input.mouseButtonDown = Input.mouseButtonUp = false;
      Input.mouseScrollDelta = new Vector2(0, 0);
      Input.keys.Clear();
      Input.keysDown.Clear();
    }

    public void Frames(int n) {
      for (int i = 0; i < n; i++) {
        Frame();
      }
    }

    void Mouse(string x, string y) {
      Input.mousePosition = new Vector3(float.Parse(x), float.Parse(y), 0);
    }

    /// <summary>
    /// Sets the held state and the edge flag, then runs one frame so Update sees the edge.
    /// </summary>
    void Button(bool down) {
      Input.mouseButton = down;
      Input.mouseButtonDown = down;
      Input.mouseButtonUp = !down;
      Frame();
    }

    /// <summary>Runs one command line; returns what it prints.</summary>
    public string Run(string line) {
      SynchronizationContext.SetSynchronizationContext(context);
      // Missing arguments or bad numbers throw to the caller; Program.Main prints them as
      // "error:".
      string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
      if (a.Length == 0) {
        return "";
      }
      switch (a[0]) {
        case "frames":
          Frames(int.Parse(a[1]));
          break;
        case "mouse":
          Mouse(a[1], a[2]);
          break;
        case "down":
          Button(true);
          break;
        case "up":
          Button(false);
          break;
        // Move, press frame, release frame: two frames in all.
        case "tap":
          Mouse(a[1], a[2]);
          Button(true);
          Button(false);
          break;
        // Press at the start, then 10 frames moving in a straight line, then release, so 12
        // frames. For "drag 0 0 100 50", step 5 is at (50, 25).
        case "drag":
          Mouse(a[1], a[2]);
          Button(true);
          for (int i = 1; i <= 10; i++) {
            float x1 = float.Parse(a[1]), y1 = float.Parse(a[2]);
            Input.mousePosition = new Vector3(x1 + (float.Parse(a[3]) - x1) * i / 10, y1 + (float.Parse(a[4]) - y1) * i / 10, 0);
            Frame();
          }
          Button(false);
          break;
        case "wheel":
          Input.mouseScrollDelta = new Vector2(0, float.Parse(a[1]));
          Frame();
          break;
        case "key":
          // An unknown key name throws. The key is held and pressed for one frame only.
          KeyCode key = Enum.Parse<KeyCode>(a[1]);
          Input.keys.Add(key);
          Input.keysDown.Add(key);
          Frame();
          break;
        case "click":
          return Click(a[1]);
        case "call":
          return Call(a[1], a.Length > 2 ? a[2] : null);
        case "focus":
          // Runs the focus handler and its continuations without advancing a frame.
          Invoke(main, "OnApplicationFocus", true);
          context.Pump(0);
          break;
        case "screen":
          return ScreenText();
        case "quit":
          Application.Quit();
          break;
        default:
          // An unknown command is reported as text rather than thrown.
          return "unknown command: " + a[0] + "\n";
      }
      return "";
    }

    /// <summary>A UI click: the IPointerClickHandlers of the object, or of its nearest parent that has one.</summary>
    string Click(string name) {
      // Only the first active object with that name is used.
      GameObject go = GameObject.all.Find(g => g.name == name && g.activeInHierarchy); // Unity's event system clicks only shown objects
      if (go == null) {
        return "no object: " + name + "\n";
      }
      // Climbs from the object itself and calls every handler on the first level that has any.
      // Higher ancestors get nothing, and no handler at all is a silent no-op.
      for (Transform t = go.transform; t != null; t = t.parent) {
        IPointerClickHandler[] handlers = t.gameObject.GetComponents<IPointerClickHandler>().ToArray();
        if (handlers.Length > 0) {
          foreach (IPointerClickHandler h in handlers) {
            try {
              h.OnPointerClick(new PointerEventData());
            } catch (Exception e) {
              UnityEngine.Debug.LogException(e);
            }
          }
          break;
        }
      }
      context.Pump(0);
      return "";
    }

    /// <summary>A public method of Main, as a button wired in the scene calls it; ARG a number or a GameObject's name.</summary>
    string Call(string method, string arg) {
      // Takes the first public method with that name and enough parameters, so an argument needs
      // at least one parameter.
      MethodInfo m = typeof(Main).GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length >= (arg == null ? 0 : 1));
      if (m == null) {
        return "no method: " + method + "\n";
      }
      ParameterInfo[] ps = m.GetParameters();
      object[] args = new object[ps.Length];
      for (int i = 0; i < ps.Length; i++) {
        // Parameters without defaults get null, which reflection turns into zero for value types.
        args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
      }
      if (arg != null) {
        // A number is converted to the first parameter's type, so "2.7" for an int becomes 3. Any
        // other text becomes the object GameObject.Find returns, which can be null.
        args[0] = double.TryParse(arg, out double n) ? Convert.ChangeType(n, ps[0].ParameterType) : GameObject.Find(arg);
      }
      try {
        m.Invoke(main, args);
      } catch (TargetInvocationException e) {
        UnityEngine.Debug.LogException(e.InnerException);
      }
      context.Pump(0);
      return "";
    }

    /// <summary>Each active field object of Main with its text, then each active object made at run time that has a text.</summary>
    string ScreenText() {
      StringBuilder sb = new StringBuilder();
      foreach (FieldInfo f in sceneFields) {
        Component c = f.GetValue(main) as Component;
        // A GameObject field has no component, so the cast gives the object itself.
        GameObject go = c != null ? c.gameObject : (GameObject)f.GetValue(main);
        // Skipped when the object is hidden or its Text or Canvas is disabled; empty texts are
        // still listed.
        if (go.activeInHierarchy && !(c is Behaviour b && !b.enabled)) {
          sb.Append(f.Name).Append(": ").Append(go.GetComponent<Text>().text).Append('\n');
        }
      }
      foreach (GameObject go in GameObject.all) {
        Text t = go.GetComponent<Text>();
        // Run-time objects are listed only when active and with non-empty text.
        if (!sceneObjects.Contains(go) && go.activeInHierarchy && t != null && t.text != "") {
          sb.Append(go.name).Append(": ").Append(t.text).Append('\n');
        }
      }
      return sb.ToString();
    }
  }

  public static class Program {
    public static void Main(string[] args) {
      // The save folder is the first argument, or .jinjaw in the user's home.
      string saveDir = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jinjaw");
      Host host = new Host(saveDir);
      string line;
      while ((line = Console.ReadLine()) != null) {
        string output;
        try {
          output = host.Run(line);
        } catch (Exception e) {
          output = "error: " + e.Message + "\n";
        }
        Console.Write(output);
        // quit's own output is written before the loop stops.
        if (line.Trim() == "quit") {
          break;
        }
      }
    }
  }
}
