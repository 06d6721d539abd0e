using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class EnterManager {
    public static GameObject go;
    public static Vector3 mapPos;
    public static int direction;
    public static void Init(Main main) {
    }
    public static void Set(int x, int y, int z, int direction) {
    }
    public static void Remove() {
    }
    public static void Move(int x, int y, int z) {
    }
  }
}
