using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class OverlapCharacterManager {
    public static void DeleteAll() {
    }
  }
}
