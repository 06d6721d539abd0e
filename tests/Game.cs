using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using JinjaWHost;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JinjaW.Tests {
  /// <summary>Runs of the game in the host, each as a new process would start it: its own static state and save folder.</summary>
  public static class Game {
    static readonly string[] GAME_ASSEMBLIES = { "Stubs", "JinjaW", "Host", "Tests" };

    sealed class FreshContext : AssemblyLoadContext {
      public FreshContext() : base(true) {
      }

      protected override Assembly Load(AssemblyName name) {
        return Array.IndexOf(GAME_ASSEMBLIES, name.Name) < 0 ? null : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
      }
    }

    /// <summary>
    /// Called first in a test: runs the calling test again in a new load context of the game and returns true,
    /// or returns false when the test already runs in one.
    /// </summary>
    public static bool Isolated(object test, [CallerMemberName] string method = null) {
      if (AssemblyLoadContext.GetLoadContext(typeof(Game).Assembly) != AssemblyLoadContext.Default) {
        return false;
      }
      FreshContext context = new FreshContext();
      try {
        Type type = context.LoadFromAssemblyName(typeof(Game).Assembly.GetName()).GetType(test.GetType().FullName);
        type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
      } catch (TargetInvocationException e) {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
      } finally {
        context.Unload();
      }
      return true;
    }

    public static string NewSaveDir() {
      string dir = Path.Combine(Path.GetTempPath(), "jinjaw-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    /// <summary>Starts the game and runs frames once Start has ended.</summary>
    public static Host Start(string saveDir = null, int frames = 50) {
      foreach (GameObject go in GameObject.all.ToArray()) {
        UnityEngine.Object.Destroy(go); // a run started before in this test ends, as its process would
      }
      CharacterManager.DeleteAll();
      Host host = new Host(saveDir ?? NewSaveDir());
      for (int i = 0; i < 2000 && UiManager.GetState(UiManager.RIGHT_UP_PARTS) != UiManager.STATE_OPEN; i++) {
        host.Frame(); // Start's file reads end on other threads: its end may take more frames on a busy machine
      }
      host.Frames(frames);
      return host;
    }

    /// <summary>Frames until the map read on other threads has ended in normal mode.</summary>
    public static void Loaded(Host host) {
      for (int i = 0; i < 500 && host.main.currentMode != Main.NORMAL_MODE; i++) {
        host.Frame();
      }
    }

    /// <summary>The count of a number in the saved storage stg_&lt;type&gt;.bytes (int32 count, total, stackIndex per number).</summary>
    public static int StorageCount(string saveDir, int type, int number) {
      return BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(saveDir, "stg_" + type + ".bytes")), number * 12);
    }

    /// <summary>Taps the top of the chip (x, y, z) on the screen, as the camera shows it now.</summary>
    public static void Tap(Host host, int x, int y, int z) {
      int ppu = host.main.mainCamera.GetComponent<PixelPerfectCamera>().assetsPPU;
      Vector3 cam = host.main.mainCamera.transform.position;
      host.Run("tap " + Math.Round((2 * (x - y) - cam.x) * ppu + Screen.width / 2) + " " + Math.Round((x + y + z - cam.y) * ppu + Screen.height / 2));
    }
  }
}
