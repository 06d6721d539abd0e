/*
 * Pure helpers that pick and describe a battle reward building from the gene level and event
 * number.
 */
namespace JinjaW {
  /// <summary>
  /// 遺伝子(バトルの授かり物)の決定
  /// </summary>
  public static class GeneManager {
    public const int DROP_KIND_NUM = 6;

    /// <summary>
    /// 授かる建物の番号(1-6)
    /// </summary>
    public static int GetDropKind(int geneLevel, int eventNumber) {
      // Cycles through 1..6: level 3 with event 2 gives 1 + 5 % 6 = 6, and level 4 with event 2
      // gives 1 + 0 = 1.
      return 1 + (geneLevel + eventNumber) % DROP_KIND_NUM;
    }

    /// <summary>
    /// 説明1(遺伝子レベルとイベント)
    /// </summary>
    public static string GetHelp1Str(int geneLevel, int eventNumber) {
      // Text ids 400 and 401 label the two numbers.
      return TextManager.Get(400) + geneLevel + " " + TextManager.Get(401) + eventNumber;
    }

    /// <summary>
    /// 説明2(授かる建物)
    /// </summary>
    public static string GetHelp2Str(int dropKind, int geneLevel) {
      return TextManager.Get(402) + dropKind + TextManager.Get(403);
    }
  }
}
