using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class Grade {
    public const int GR_N = 1;
    public const int GR_R = 2;
    public const int GR_SR = 3;
    public const int GR_SSR = 4;
    public static void Init() {
    }
    public static int GetGrade(int type, int number) {
      return 0;
    }
  }
}
