/*
 * Holds the master values of one map object: a type code from the TYPE_ constants, a number within
 * that type, a direction index, footprint sizes wx, wy and wz, an animation count, and grade and
 * material kind in mog. The is-methods test only the type code, except isWaterSrc, which also
 * needs number 3 of the etc type.
 */
namespace JinjaW {
  /// <summary>
  /// マップオブジェクトのマスタ（種類・番号・向き・チップ数・アニメーション数・グレードと素材）
  /// </summary>
  public class MapObject {
    public const int TYPE_GROUND = 1;
    public const int TYPE_STEP = 2;
    public const int TYPE_BUILDING = 3;
    public const int TYPE_TREE = 4;
    public const int TYPE_ETC = 5;
    public const int TYPE_BEAST = 6;
    public const int TYPE_CHARA = 7;
    public const int TYPE_SUIJINKYO = 8;
    public const int TYPE_SHRINE = 9;
    public const int NUM_ETC_ENTER = 1;
    public const int NUM_ETC_SANPO = 2;
    public const int NUM_ETC_WATER_SRC = 3;
    public byte type;
    public byte number;
    public byte direction;
    /// <summary>
    /// Footprint in chips along x, y and height; MapRect.SetRedRect uses wx and wy to mark the
    /// covered squares.
    /// </summary>
    public byte wx;
    public byte wy;
    public byte wz;
    public byte animationNum;
    public MaterialOriginGrowth mog = new MaterialOriginGrowth();
    /// <summary>建物かどうか</summary>
    public bool isBuilding() {
      return type == TYPE_BUILDING;
    }
    /// <summary>木かどうか</summary>
    public bool isTree() {
      return type == TYPE_TREE;
    }
    /// <summary>その他（入り口・散歩先・水源）かどうか</summary>
    public bool isEtc() {
      return type == TYPE_ETC;
    }
    /// <summary>水神かどうか</summary>
    public bool isSuijinkyo() {
      return type == TYPE_SUIJINKYO;
    }
    /// <summary>水源かどうか</summary>
    public bool isWaterSrc() {
      return type == TYPE_ETC && number == NUM_ETC_WATER_SRC;
    }
  }
}
