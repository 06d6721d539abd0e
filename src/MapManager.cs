using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class MapManager {
    public static byte[] tmpData = new byte[Main.MAP_SIZE_X * Main.MAP_SIZE_Y * Main.MAP_SIZE_Z * 8 + 64];
    public static int[] objTypes = new int[11];
    public static int basePower;
    public static int power;
    public static int addCoin;
    public static int addPrayer;
    public static void CalcPower() {
    }
    public static void SaveMapToLocal() {
    }
    public static void Init(Main main) {
    }
    public static async UniTask LoadMapFromLocal(MapChip[] mapChips, short mapNumber) {
    }
    public static void SetEditPutInfo(EditPutInfo info) {
    }
    public static bool isPuttable(MapObject mo, int x, int y, int z, int pbi) {
      return false;
    }
    public static void SetVisibleByPut(int x, int y, int z) {
    }
    public static void SetVisibleByRemove(int x, int y, int z) {
    }
    public static void InitVisibles() {
    }
  }
}
