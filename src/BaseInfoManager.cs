using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class BaseInfoManager {
    public static short mapNumber;
    public static int jinjaLv;
    public static int coin;
    public static int prayer;
    public static int orb;
    public static int diamond;
    public static int geneLevel;
    public static DateTime lastDailyTime;
    public static DateTime lastTime;
    public static int checksum;
    public static async UniTask LoadFromLocal() {
    }
    public static async UniTask CheckAndSave() {
    }
    public static void CheckAndSaveSync() {
    }
    public static void SetLevel(int level) {
    }
    public static void SetCoin(int value) {
    }
    public static void SetPrayer(int value) {
    }
    public static void SetOrb(int value) {
    }
    public static void SetDiamond(int value) {
    }
    public static void SetWorker(int n) {
    }
    public static void SetWorkerMax(int n) {
    }
    public static void SetLastTime(DateTime t) {
    }
  }
}
