namespace JinjaW {
  /// <summary>
  /// 職員のマスターデータ
  /// </summary>
  public class StaffMaster {
    /// <summary>
    /// 0: 通常、それ以外: 特別
    /// </summary>
    public int staffType;
    public int unlockLevel;
    /// <summary>
    /// キャラの絵の番号(7_番号_向き)
    /// </summary>
    public int number;
  }
}
