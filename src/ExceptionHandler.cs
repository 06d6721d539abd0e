using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class ExceptionHandler {
    public static bool isError;
    public static void Init(Main main) {
    }
  }
}
