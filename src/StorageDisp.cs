namespace JinjaW {
  /// <summary>
  /// 倉庫のタブに並べる1品目（種類・番号）
  /// </summary>
  public class StorageDisp {
    public int type, number;
  }
}
