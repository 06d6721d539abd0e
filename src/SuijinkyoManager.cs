using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class SuijinkyoManager {
    public static void Init(Main main) {
    }
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
    }
    public static void Remove(int number, int x, int y, int z, Main main, bool isMove) {
    }
  }
}
