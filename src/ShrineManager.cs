/*
 * Tracks the origin positions of placed shrines and keeps MapManager.objTypes[9] as the number
 * placed. Set places the master for the given number and direction through main, and Remove
 * deletes the shrine containing a chip. Move shifts every origin, and SetRouteGoal makes the first
 * shrine the goal of the main-to-shrine route. Origins are map coordinates stored as Vector3.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class ShrineManager {
    static List<Vector3> origins = new List<Vector3>();

    /// <summary>
    /// 神社の一覧を空にする
    /// </summary>
    public static void Init(Main main) {
      origins.Clear();
    }

    /// <summary>
    /// 神社かどうか
    /// </summary>
    public static bool isShrine(MapObject mo) {
      return mo != null && mo.type == MapObject.TYPE_SHRINE;
    }

    /// <summary>
    /// 神社を配置する
    /// </summary>
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
      origins.RemoveAll(o => !isShrine(GetChip(main, o)?.mo)); // マップ切替で消えた神社を除く
      // The dictionary indexer throws if no shrine master has this number and direction; "9_1_0"
      // is the only shrine key in MapObjects.
      main.PutMapObject(MapObjects.mapObjects[MapObject.TYPE_SHRINE + "_" + number + "_" + direction], x, y, z);
      origins.Add(new Vector3(x, y, z));
      MapManager.objTypes[9] += 1;
      if (main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>
    /// 最初の神社の正面（+y側）のチップを参拝ルートのゴールにする
    /// </summary>
    public static void SetRouteGoal(Main main) {
      if (origins.Count == 0) {
        return;
      }
      Vector3 o = origins[0];
      MapObject mo = GetChip(main, o).mo;
      // The goal is the middle chip in front of the shrine: origin (4,4,1) with wx = wy = 3 gives
      // (5,7,1), facing direction 3 (-y) toward the shrine.
      RouteManager.SetGoal(RouteManager.TYPE_MAIN_TO_SHRINE, (int)o.x + mo.wx / 2, (int)o.y + mo.wy, (int)o.z, 3);
    }

    /// <summary>
    /// x,y,zのチップを含む神社を削除する
    /// </summary>
    public static void Remove(int x, int y, int z, Main main, bool isMove) {
      MapChip mc = GetChip(main, new Vector3(x, y, z));
      // origins.Remove deletes only an exact match, so x - cx, y - cy and z - cz must equal the
      // origin that Set recorded.
      origins.Remove(new Vector3(x - mc.cx, y - mc.cy, z - mc.cz));
      main.RemoveMapObject(x, y, z);
      MapManager.objTypes[9] -= 1;
      // When isMove is set, the save is skipped even in edit mode.
      if (main.currentMode == Main.EDIT_MODE && !isMove) {
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>
    /// 神社の位置を移動する（チップはMain.SlideMapで移動済み）
    /// </summary>
    public static void Move(int x, int y, int z, Main main) {
      for (int i = 0; i < origins.Count; i++) {
        origins[i] = origins[i] + new Vector3(x, y, z);
      }
    }

    static MapChip GetChip(Main main, Vector3 p) {
      return main.mapChips[(int)p.x + (int)p.y * Main.MAP_SIZE_X + (int)p.z * Main.MAP_SIZE_X * Main.MAP_SIZE_Y];
    }
  }
}
