using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class WorshiperManager {
    public static void Update(float dTime, Main main) {
    }
    public static void DeleteAll() {
    }
  }
}
