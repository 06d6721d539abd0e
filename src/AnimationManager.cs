using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class AnimationManager {
    public static void SetSprites(Dictionary<string, Sprite> sprites) {
    }
    public static void Update(float dTime) {
    }
    public static void ClearAnimationTargets() {
    }
  }
}
