using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class MessageWindow {
    public static int state;
    public static void Init(Main main) {
    }
    public static void Update(float dTime) {
    }
    public static void Disp(string text, string btnText, Action onClick) {
    }
    public static void OnClickOkBtn() {
    }
  }
}
