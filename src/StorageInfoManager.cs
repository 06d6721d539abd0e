using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class StorageInfoManager {
    public const int TYPE_BUILDING = 3;
    public const int TYPE_TREE = 4;
    public const int TYPE_CHARA = 7;
    public static StorageInfo[][] storageInfosList = new StorageInfo[10][];
    public static StorageInfo[] buildingStorageInfos = new StorageInfo[46];
    public static StorageInfo[] treeStorageInfos = new StorageInfo[35];
    public static async UniTask Init() {
    }
    public static StorageInfo Get(int type, int number) {
      return null;
    }
    public static async UniTask SaveToLocal(int type) {
    }
    public static void SaveToLocalSync(int type) {
    }
  }
}
