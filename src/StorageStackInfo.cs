namespace JinjaW {
  /// <summary>
  /// 倉庫に戻した建物のレベルと最大レベル
  /// </summary>
  public class StorageStackInfo {
    public int level, maxLevel;
  }
}
