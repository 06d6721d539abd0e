using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class SanpoManager {
    public static GameObject go;
    public static Vector3 mapPos;
    public static int direction;
    public static void Init(Main main) {
    }
    public static void Set(int x, int y, int z, int direction) {
    }
    public static void Remove() {
    }
  }
}
