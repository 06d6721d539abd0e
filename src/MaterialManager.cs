using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class MaterialManager {
    public static int GetAbsenceCoin(double sec) {
      return 0;
    }
    public static int GetAbsencePrayer(double sec) {
      return 0;
    }
    public static double GetLevelUpMaterialNum(int level, int grade) {
      return 0;
    }
    public static double GetLevelUpStoneNum() {
      return 0;
    }
  }
}
