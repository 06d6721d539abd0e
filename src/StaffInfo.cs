using System;

namespace JinjaW {
  /// <summary>
  /// 職員1人の情報
  /// </summary>
  public class StaffInfo {
    public int staffNumber, level, maxLevel, isLevelUp;
    /// <summary>
    /// レベルアップが終わる時刻(UTC)
    /// </summary>
    public DateTime levelUpEnd;
  }
}
