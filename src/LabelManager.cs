using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class LabelManager {
    public static void Init(Main main) {
    }
    public static void Add(string text, Vector3 worldPos) {
    }
    public static void Update(float dTime, Main main) {
    }
  }
}
