using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class Terminate {
    public static void Init(Main main) {
    }
  }
}
