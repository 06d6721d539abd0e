/*
 * Lookup table of grade by object type and number, filled from the master map objects when Init
 * runs.
 */
namespace JinjaW {
  /// <summary>
  /// グレード（N・R・SR・SSR）の表
  /// </summary>
  public static class Grade {
    public const int GR_N = 1;
    public const int GR_R = 2;
    public const int GR_SR = 3;
    public const int GR_SSR = 4;
    /// <summary>
    /// Flat table indexed as type * 256 + number, so type must be below 10 and number below 256;
    /// entries never filled return 0.
    /// </summary>
    static byte[] grades = new byte[10 * 256];
    /// <summary>マスタデータからグレード表を作る</summary>
    public static void Init() {
      foreach (MapObject mo in MapObjects.mapObjects.Values) {
        grades[mo.type * 256 + mo.number] = mo.mog.grade;
      }
    }
    /// <summary>種類・番号のグレードを返す</summary>
    public static int GetGrade(int type, int number) {
      return grades[type * 256 + number];
    }
  }
}
