/*
 * Tracks how many objects are placed for each grade 0 to 4 against a limit for each grade;
 * AddGradeCount changes a count by a signed amount.
 */
namespace JinjaW {
  /// <summary>
  /// グレード毎の配置数と配置上限
  /// </summary>
  public static class PutCount {
    public static int[] counts = new int[5];
    public static int[] maxNum = { 0, 30, 10, 3, 1 };
    /// <summary>グレードの配置数を増減する</summary>
    public static void AddGradeCount(byte grade, int add) {
      counts[grade] += add;
    }
  }
}
