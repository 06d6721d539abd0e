using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class ConfigWindow {
    public static int state;
    public static void Init(Main main) {
    }
    public static void Update(float dTime) {
    }
  }
}
