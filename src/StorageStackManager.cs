using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class StorageStackManager {
    public static void Init() {
    }
    public static void Push(int type, int number, int level, int maxLevel) {
    }
    public static StorageStackInfo Pop(int type, int number) {
      return null;
    }
    public static async UniTask<StorageStackInfo> Peek(int type, int number) { return null; }
  }
}
