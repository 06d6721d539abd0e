using System;
using System.IO;
using System.Reflection;
using JinjaW;
using JinjaWHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JinjaW.Tests {
  /// <summary>A fresh run of the game in the host, as if the program had just started, on its own save folder.</summary>
  public static class Game {
    public static string NewSaveDir() {
      string dir = Path.Combine(Path.GetTempPath(), "jinjaw-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    public static Host Start(string saveDir = null, int frames = 50) {
      ResetStatics(typeof(Main).Assembly);
      ResetStatics(typeof(UnityEngine.GameObject).Assembly);
      Host host = new Host(saveDir ?? NewSaveDir());
      host.Frames(frames);
      return host;
    }

    /// <summary>Each run of the program starts with its static state new, as a new process would.</summary>
    static void ResetStatics(Assembly assembly) {
      foreach (Type t in assembly.GetTypes()) {
        if (t.IsGenericTypeDefinition) {
          continue;
        }
        foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
          if (!f.IsLiteral && !f.IsInitOnly) {
            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
          }
        }
        t.TypeInitializer?.Invoke(null, null);
      }
    }
  }
}
