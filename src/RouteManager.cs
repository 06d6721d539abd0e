using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class RouteManager {
    public const int TYPE_MAIN_TO_SHRINE = 0;
    public const int TYPE_MAIN_GROUND = 1;
    public const int TYPE_ENTER_TO_MAIN = 2;
    public static bool isWalkable(int x, int y, int z) {
      return false;
    }
    public static void Init() {
    }
    public static void SetGoal(int type, int x, int y, int z, int direction) {
    }
    public static void SetRoute(int type, int x, int y, int z, int direction) {
    }
    public static void ClearRoute(int type) {
    }
    public static int GetDirection(int type, int x, int y, int z) {
      return 0;
    }
  }
}
