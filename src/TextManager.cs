using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class TextManager {
    public static void Init(int lang) {
    }
    public static string Get(int id) {
      return "";
    }
  }
}
