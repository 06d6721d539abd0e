using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class TimeManager {
    public static async UniTask LoadFromLocal() {
    }
    public static void CheckAndSaveSync() {
    }
    public static DateTime GetLastHooh() {
      return DateTime.MinValue;
    }
    public static void SetLastHooh(DateTime t) {
    }
    public static DateTime GetLastEventTicket() {
      return DateTime.MinValue;
    }
    public static void SetLastEventTicket(DateTime t) {
    }
  }
}
