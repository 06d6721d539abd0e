/*
 * Computes material amounts and durations from simple formulas. Absence income counts only whole
 * minutes, and the level-up cost grows with the square of the level times the grade.
 */
using System;

namespace JinjaW {
  /// <summary>
  /// 不在時の収入とレベルアップの必要数を計算する
  /// </summary>
  public static class MaterialManager {
    /// <summary>不在秒数分のコイン（1分毎にMapManager.addCoin）</summary>
    public static int GetAbsenceCoin(double sec) {
      // Partial minutes are dropped: 150 seconds counts as 2 minutes, which gives 2 * addCoin.
      return (int)(sec / 60) * MapManager.addCoin;
    }
    /// <summary>不在秒数分の祈り（1分毎にMapManager.addPrayer）</summary>
    public static int GetAbsencePrayer(double sec) {
      return (int)(sec / 60) * MapManager.addPrayer;
    }
    /// <summary>レベルupに必要なコイン・祈りの数</summary>
    public static double GetLevelUpMaterialNum(int level, int grade) {
      // Level 3 at grade 2 gives 10 * 9 * 2 = 180.
      return 10.0 * level * level * grade;
    }
    /// <summary>特殊型職員のレベルupに必要な石の数</summary>
    public static double GetLevelUpStoneNum() {
      return 1;
    }
    /// <summary>建物の作業・職員のレベルupにかかる時間（上がった後のレベル x 60秒）</summary>
    public static TimeSpan GetLevelUpTime(int level) {
      return TimeSpan.FromSeconds(60 * level);
    }
  }
}
