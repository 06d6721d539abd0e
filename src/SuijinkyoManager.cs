/*
 * Places and removes suijinkyo objects on the map and keeps a list of their origin positions. Set
 * and Remove both make the map change through Main and save the map only in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class SuijinkyoManager {
    static List<Vector3> origins = new List<Vector3>();

    /// <summary>
    /// 水神鏡の一覧を空にする
    /// </summary>
    public static void Init(Main main) {
      origins.Clear();
    }

    /// <summary>
    /// 水神鏡を配置する
    /// </summary>
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
      // For a move, the old object is removed with isMove set, so that step does not save the map
      // by itself.
      if (MapManager.TakeMoving(x, y, z) is Vector3 o) { // 移動：元の水神鏡を消す
        Remove(number, (int)o.x, (int)o.y, (int)o.z, main, true);
      }
      // Drops any stored origin whose chip is empty or no longer holds a suijinkyo, because the
      // null-conditional chain gives null there and null != true.
      origins.RemoveAll(o => main.mapChips[(int)o.x + (int)o.y * Main.MAP_SIZE_X + (int)o.z * Main.MAP_SIZE_X * Main.MAP_SIZE_Y]?.mo?.isSuijinkyo() != true);
      main.PutMapObject(MapObjects.mapObjects[MapObject.TYPE_SUIJINKYO + "_" + number + "_" + direction], x, y, z);
      origins.Add(new Vector3(x, y, z));
      if (main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>
    /// x,y,zのチップを含む水神鏡を削除する
    /// </summary>
    public static void Remove(int number, int x, int y, int z, Main main, bool isMove) {
      MapChip mc = main.mapChips[x + y * Main.MAP_SIZE_X + z * Main.MAP_SIZE_X * Main.MAP_SIZE_Y];
      // The chip's offsets lead back to the object's origin: a tap at (5,4,1) on a chip offset by
      // (1,0,0) removes origin (4,4,1).
      origins.Remove(new Vector3(x - mc.cx, y - mc.cy, z - mc.cz));
      main.RemoveMapObject(x, y, z);
      if (main.currentMode == Main.EDIT_MODE && !isMove) {
        MapManager.SaveMapToLocal();
      }
    }
  }
}
