using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class PutBuildingManager {
    public static PutBuilding[] putBuildings = new PutBuilding[256];
    public static void SaveToLocalSync() {
    }
    public static void Init(Main main) {
    }
    public static int GetUseableIndex() {
      return 0;
    }
  }
}
