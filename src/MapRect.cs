using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class MapRect {
    public static async UniTask Init(Main main, int z) {
    }
    public static void SetRectsZ(int z) {
    }
    public static void ChangeRectDisp(bool disp) {
    }
    public static void ChangeBaseZ(int d) {
    }
    public static void SetRedRect(MapObject mo, int x, int y, int z) {
    }
    public static void ClearRedRect() {
    }
  }
}
