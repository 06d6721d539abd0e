using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class StorageManager {
    public static StorageDisp[][] storageDispsList = new StorageDisp[9][];
    public static async UniTask Init(Main main) {
    }
    public static void AddObject(int type, int number, int add) {
    }
    public static void StartParts() {
    }
    public static void EndParts() {
    }
    public static void Update(float dTime) {
    }
  }
}
