using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class PutCount {
    public static int[] counts = new int[5];
    public static int[] maxNum = { 0, 0, 0, 0, 0 };
    public static void AddGradeCount(byte grade, int add) {
    }
  }
}
