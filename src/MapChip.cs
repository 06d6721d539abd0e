/*
 * One cell of the map grid. mo is the object occupying it, and cx, cy, cz give this cell's offset
 * inside that object. Only the 0,0,0 cell is counted by CalcPower and used when loading. pbi links
 * the cell to a placed building, and go is its display object.
 */
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// マップの1チップ（置かれたオブジェクト、その中の位置、配置建物インデックス、表示）
  /// </summary>
  public class MapChip {
    public MapObject mo;
    public byte cx, cy, cz, pbi;
    public GameObject go;
    /// <summary>表示を破棄して空にする</summary>
    public void Clear() {
      if (go != null) {
        Object.Destroy(go);
      }
      Empty();
    }
    /// <summary>
    /// Resets the fields without destroying go; Move needs this because go now belongs to dst.
    /// </summary>
    void Empty() {
      mo = null;
      cx = cy = cz = pbi = 0;
      go = null;
    }
    /// <summary>中身と表示をdst（x,y,zの位置）に移して空にする</summary>
    public void Move(MapChip dst, int x, int y, int z) {
      dst.mo = mo;
      dst.cx = cx;
      dst.cy = cy;
      dst.cz = cz;
      dst.pbi = pbi;
      dst.go = go;
      if (go != null) {
        // A cell with cz above 0 is drawn one unit higher.
        go.transform.position = Main.MapToWorld(x, y, z, Main.OBJ_GROUND) + (cz > 0 ? new Vector3(0, 1, 0) : new Vector3());
      }
      Empty();
    }
    /// <summary>地面かどうか</summary>
    public bool isGround() {
      // Only ground number 1 counts; other ground numbers are caught by isGroundSea.
      return mo != null && mo.type == MapObject.TYPE_GROUND && mo.number == 1;
    }
    /// <summary>段差かどうか</summary>
    public bool isGroundStep() {
      return mo != null && mo.type == MapObject.TYPE_STEP;
    }
    /// <summary>地面か海かどうか</summary>
    public bool isGroundSea() {
      return mo != null && mo.type == MapObject.TYPE_GROUND;
    }
    /// <summary>地面・海・段差かどうか</summary>
    public bool isGroundSeaStep() {
      return isGroundSea() || isGroundStep();
    }
    /// <summary>タップできるオブジェクト（建物・木・水神・神社・その他。水源はwithWaterSrcの時だけ）かどうか</summary>
    public bool isTappableObject(bool withWaterSrc) {
      // Depends on type order: every type above TYPE_STEP counts except beasts and characters, and
      // water sources count only when withWaterSrc is true.
      return mo != null && mo.type > MapObject.TYPE_STEP && mo.type != MapObject.TYPE_BEAST && mo.type != MapObject.TYPE_CHARA
        && (withWaterSrc || !mo.isWaterSrc());
    }
  }
}
