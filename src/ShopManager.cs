using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class ShopManager {
    public static int state;
    public static async UniTask Init(Main main) {
    }
    public static void Update(float dTime) {
    }
  }
}
