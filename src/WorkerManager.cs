using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class WorkerManager {
    public static void Init(Main main) {
    }
    public static async UniTask LoadFromLocal() {
    }
    public static int GetWorkerNum() {
      return 0;
    }
    public static int GetMaxWorkerNum() {
      return 0;
    }
    public static void ClearTimePlate() {
    }
    public static bool isWorking(int mapNumber, int pbi) {
      return false;
    }
    public static async UniTask Update(float dTime) {
    }
  }
}
