/*
 * Holds one storage entry: its type, number, owned count, total and stack size.
 */
namespace JinjaW {
  /// <summary>
  /// 倉庫の1品目（種類・番号）の所持数・総数・レベルスタックの数
  /// </summary>
  public class StorageInfo {
    public int type, number, count, total, stackIndex;
  }
}
