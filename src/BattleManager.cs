using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class BattleManager {
    public static int[] battleSpeeds = { 1, 2, 4, 8 };
    public static int enemyLevel;
    public static void StartStaffToBattle() {
    }
    public static void InitBattleData(int eventNumber) {
    }
    public static void InitEnemyLife(int level, int eventNumber) {
    }
    public static int GetEnemyIndex(int level, int eventNumber) {
      return 0;
    }
    public static void EnterEnemy(int index) {
    }
    public static async UniTask Update(float dTime) {
    }
    public static void DeleteEnemyAll() {
    }
    public static void DeleteBeastAll() {
    }
    public static void ReturnStaffFromBattle() {
    }
  }
}
