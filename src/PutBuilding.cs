/*
 * Plain record of one placed building's index, origin chip, levels and worker.
 */
namespace JinjaW {
  /// <summary>
  /// 配置した建物（配置建物インデックス・起点のチップ・レベル・最大レベル・大工さん）
  /// </summary>
  public class PutBuilding {
    public int pbi, mci, level, maxLevel, workerIndex;
  }
}
