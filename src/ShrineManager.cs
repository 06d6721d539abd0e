using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class ShrineManager {
    public static void Init(Main main) {
    }
    public static bool isShrine(MapObject mo) {
      return false;
    }
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
    }
    public static void SetRouteGoal(Main main) {
    }
    public static void Remove(int x, int y, int z, Main main, bool isMove) {
    }
    public static void Move(int x, int y, int z, Main main) {
    }
  }
}
