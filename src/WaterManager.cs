using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class WaterManager {
    public const int STATE_OFF = 0;
    public const int STATE_ON = 1;
    public static int state;
    public static int[] waterReserves = new int[Main.MAP_SIZE_X * Main.MAP_SIZE_Y * Main.MAP_SIZE_Z];
    public static void Init() {
    }
    public static void Start(Main main) {
    }
    public static void Stop(Main main) {
    }
    public static void Update(float dTime, Main main) {
    }
    public static void SetWaterSrc(int direction, int x, int y, int z, Main main) {
    }
    public static void SetWaterReserves() {
    }
    public static void Remove(int index, Main main) {
    }
    public static int GetWaterSrcIndex(int x, int y, int z) {
      return 0;
    }
    public static void MoveWaterSrc(int x, int y, int z) {
    }
    public static void Clear(Main main) {
    }
    public static void ClearWaterSrc() {
    }
  }
}
