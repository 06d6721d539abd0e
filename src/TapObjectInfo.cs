/*
 * Carries what a tap hit (a map chip, a character, an entrance or a walk destination) with its map
 * position, for the button handlers to read.
 */
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// タップした対象（チップ・キャラ・水源・入り口・散歩先）
  /// </summary>
  public class TapObjectInfo {
    public MapChip mc;
    public Character chara;
    public Vector3 mapPos;
    public int waterSrcIndex;
    public bool isEnter;
    public bool isSanpo;
    public TapObjectInfo(MapChip mc, Character chara, Vector3 mapPos, int waterSrcIndex, bool isEnter, bool isSanpo) {
      this.mc = mc;
      this.chara = chara;
      this.mapPos = mapPos;
      this.waterSrcIndex = waterSrcIndex;
      this.isEnter = isEnter;
      this.isSanpo = isSanpo;
    }
    /// <summary>タップしたオブジェクトの起点のチップのインデックスを返す</summary>
    public int GetOriginMci() {
      // Subtracts the chip's offset from the tapped position and flattens it x first, so mapPos
      // (6,3,0) with offset (2,1,0) gives origin (4,2,0). Needs mc to be non-null.
      return (int)mapPos.x - mc.cx + ((int)mapPos.y - mc.cy) * Main.MAP_SIZE_X + ((int)mapPos.z - mc.cz) * Main.MAP_SIZE_X * Main.MAP_SIZE_Y;
    }
  }
}
