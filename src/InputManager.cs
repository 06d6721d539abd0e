using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class InputManager {
    public const int MD_TAP = 1;
    public const int MU_TAP = 2;
    public const int PINCH_OUT = 3;
    public const int PINCH_IN = 4;
    public const int SWIPE_UP = 5;
    public const int SWIPE_DOWN = 6;
    public const int ARROW_UP = 7;
    public const int ARROW_DOWN = 8;
    public const int ARROW_UP_HOLD = 9;
    public const int ARROW_DOWN_HOLD = 10;
    public const int EXIT = 2200;
    public static Vector3 msPos;
    public static Vector3 msPosPre;
    public static Vector3 startPos = new Vector3(-1, -1, 0);
    public static void Init() {
    }
    public static void ReadInput(float time, float deltaTime) {
    }
    public static void ClearInputs() {
    }
    public static void WaitInputs(float seconds) {
    }
    public static bool Check(int code) {
      return false;
    }
    public static bool isDrag() {
      return false;
    }
    public static bool isNotDragOrPinchDone() {
      return false;
    }
  }
}
