/*
 * Builds a dictionary of map object masters once, in the static constructor, from a byte table. It
 * adds one entry for each row and direction. Keys join type, number and direction with
 * underscores, so a row whose direction count is 4 yields four entries that share the same sizes.
 */
using System.Collections.Generic;

namespace JinjaW {
  /// <summary>
  /// マップオブジェクトのマスタデータ。キーは "種類_番号_向き"
  /// </summary>
  public static class MapObjects {
    /// <summary>
    /// Filled by the static constructor before the class is first used; for example, the shrine row
    /// gives the single key "9_1_0".
    /// </summary>
    public static Dictionary<string, MapObject> mapObjects = new Dictionary<string, MapObject>();

    // 種類, 番号, 向きの数, wx, wy, wz, アニメーション数, グレード, 素材の種類
    static readonly byte[,] TABLE = {
      { 1, 1, 1, 1, 1, 1, 1, 1, 0 }, // 地面
      { 1, 2, 1, 1, 1, 1, 1, 1, 0 }, // 海
      { 2, 1, 4, 1, 1, 1, 1, 1, 0 }, // 段差
      { 3, 1, 1, 1, 1, 1, 1, 1, 0 },
      { 3, 2, 1, 2, 2, 2, 1, 1, 1 },
      { 3, 3, 1, 2, 2, 2, 1, 2, 0 },
      { 3, 4, 1, 2, 2, 3, 1, 2, 1 },
      { 3, 5, 1, 3, 3, 3, 1, 3, 0 },
      { 3, 6, 1, 3, 3, 4, 1, 4, 1 },
      { 4, 1, 1, 1, 1, 2, 1, 1, 0 },
      { 4, 2, 1, 1, 1, 2, 1, 2, 0 },
      { 4, 3, 1, 1, 1, 2, 1, 3, 0 },
      { 5, 1, 4, 1, 1, 1, 1, 1, 0 }, // 入り口
      { 5, 2, 4, 1, 1, 1, 1, 1, 0 }, // 散歩先
      { 5, 3, 4, 1, 1, 1, 2, 1, 0 }, // 水源
      { 6, 1, 4, 1, 1, 1, 1, 1, 0 }, // 魔獣
      { 6, 2, 1, 1, 1, 1, 1, 1, 0 }, // 戦闘の敵
      { 7, 1, 4, 1, 1, 1, 1, 1, 0 }, // 職員
      { 7, 2, 4, 1, 1, 1, 1, 1, 0 },
      { 7, 3, 4, 1, 1, 1, 1, 1, 0 },
      { 8, 1, 1, 2, 2, 2, 1, 1, 0 }, // 水神
      { 9, 1, 1, 3, 3, 3, 1, 1, 0 }, // 神社
    };

    static MapObjects() {
      for (int i = 0; i < TABLE.GetLength(0); i++) {
        // Column 2 is the direction count: the step row {2,1,4,...} creates directions 0 to 3,
        // with keys "2_1_0" through "2_1_3".
        for (byte d = 0; d < TABLE[i, 2]; d++) {
          MapObject mo = new MapObject {
            type = TABLE[i, 0], number = TABLE[i, 1], direction = d,
            wx = TABLE[i, 3], wy = TABLE[i, 4], wz = TABLE[i, 5], animationNum = TABLE[i, 6]
          };
          mo.mog.grade = TABLE[i, 7];
          mo.mog.materialType = TABLE[i, 8];
          // Dictionary.Add throws on a repeated key, so each pair of type and number may appear in
          // only one row.
          mapObjects.Add(mo.type + "_" + mo.number + "_" + d, mo);
        }
      }
    }
  }
}
