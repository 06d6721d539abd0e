using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class StaffManager {
    public static List<StaffInfo> staffs = new List<StaffInfo>();
    public static List<StaffMaster> staffMasters = new List<StaffMaster>();
    public static async UniTask Init(Main main) {
    }
    public static async UniTask UnlockByJinjaLevel(int jinjaLv) {
    }
    public static void StartParts() {
    }
    public static void EndParts() {
    }
    public static async UniTask Update(float dTime) {
    }
  }
}
