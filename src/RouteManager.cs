/*
 * Builds three independent routes over the 3D chip grid by breadth-first search outward from each
 * route's goal. Every reachable chip stores the direction to step toward the goal, or -1. A chip
 * is walkable when it is empty, has ground or a step below it, and holds no water. GetNextZ allows
 * a move to change height by one level only at steps. A route reflects the map as it was when
 * SetRoute last ran.
 */
using System;
using UnityEngine;

namespace JinjaW {
  public static class RouteManager {
    public const int TYPE_MAIN_TO_SHRINE = 0;
    public const int TYPE_MAIN_GROUND = 1;
    public const int TYPE_ENTER_TO_MAIN = 2;
    const int MAP_SIZE = Main.MAP_SIZE_X * Main.MAP_SIZE_Y;
    /// <summary>
    /// A chip index is x + y * MAP_SIZE_X + z * MAP_SIZE, and each direction array holds one entry
    /// per chip.
    /// </summary>
    const int MAP_SIZE_3 = MAP_SIZE * Main.MAP_SIZE_Z;
    // 向き 0:+x 1:+y 2:-x 3:-y
    static readonly int[] DX = { 1, 0, -1, 0 };
    static readonly int[] DY = { 0, 1, 0, -1 };
    static int[] goals = new int[3];
    static int[] goalDirections = new int[3];
    static sbyte[][] directions = { new sbyte[MAP_SIZE_3], new sbyte[MAP_SIZE_3], new sbyte[MAP_SIZE_3] };
    /// <summary>
    /// Shared by all route types. A chip is queued only while its direction is still -1 and is then
    /// given a direction, so it enters at most once per search and this size is enough.
    /// </summary>
    static int[] queue = new int[MAP_SIZE_3];

    /// <summary>
    /// 歩けるチップか（空で、下が地面か階段で、水が流れていない）
    /// </summary>
    public static bool isWalkable(int x, int y, int z) {
      MapChip[] chips = UiManager.main.mapChips;
      // z below 1 is rejected because the chip underneath is read at mci - MAP_SIZE.
      if (chips == null || x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || z < 1 || z >= Main.MAP_SIZE_Z) {
        return false;
      }
      int mci = x + y * Main.MAP_SIZE_X + z * MAP_SIZE;
      MapChip under = chips[mci - MAP_SIZE];
      return chips[mci].mo == null && (under.isGround() || under.isGroundStep()) && WaterManager.waterReserves[mci] == 0;
    }

    /// <summary>
    /// 全ルートを初期化する
    /// </summary>
    public static void Init() {
      for (int t = 0; t < 3; t++) {
        goals[t] = -1;
        ClearRoute(t);
      }
    }

    /// <summary>
    /// ゴールを設定する
    /// </summary>
    public static void SetGoal(int type, int x, int y, int z, int direction) {
      goals[type] = x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || z < 0 || z >= Main.MAP_SIZE_Z ? -1 : x + y * Main.MAP_SIZE_X + z * MAP_SIZE; // マップ外はゴールなし
      goalDirections[type] = direction;
    }

    /// <summary>
    /// ゴールからの幅優先探索で、各チップにゴールへ向かう向きを設定する
    /// </summary>
    public static void SetRoute(int type, int x, int y, int z, int direction) {
      // A negative x keeps the stored goal and only rebuilds the route.
      if (x >= 0) {
        SetGoal(type, x, y, z, direction);
      }
      ClearRoute(type);
      int goal = goals[type];
      if (goal < 0) {
        return;
      }
      sbyte[] dirs = directions[type];
      // The goal stores the direction given to SetGoal, and GetNextPos treats a walker standing
      // there as having arrived.
      dirs[goal] = (sbyte)goalDirections[type];
      int head = 0, tail = 0;
      queue[tail++] = goal;
      while (head < tail) {
        int c = queue[head++];
        int cx = c % Main.MAP_SIZE_X, cy = c / Main.MAP_SIZE_X % Main.MAP_SIZE_Y, cz = c / MAP_SIZE;
        for (int d = 0; d < 4; d++) {
          int nx = cx - DX[d], ny = cy - DY[d]; // 向きdに進むとcに着くチップ
          // The neighbour may be one level lower or higher. For c at (5,5,2) and d = 0 (+x), the
          // candidates are (4,5,1), (4,5,2) and (4,5,3); each is accepted only if stepping +x from
          // it lands at height 2.
          for (int nz = cz - 1; nz <= cz + 1; nz++) {
            int n = nx + ny * Main.MAP_SIZE_X + nz * MAP_SIZE;
            if (isWalkable(nx, ny, nz) && dirs[n] < 0 && GetNextZ(nx, ny, nz, cx, cy) == cz) {
              dirs[n] = (sbyte)d;
              queue[tail++] = n;
            }
          }
        }
      }
    }

    /// <summary>
    /// x,y,zから隣のnx,nyへ進んだ先の高さ（進めない:-1）。上下は階段を越えるときだけ
    /// </summary>
    static int GetNextZ(int x, int y, int z, int nx, int ny) {
      if (isWalkable(nx, ny, z)) {
        return z;
      }
      // Going up one level needs a step under the destination or under the current position.
      if (isWalkable(nx, ny, z + 1) && (IsStep(nx, ny, z) || IsStep(x, y, z - 1))) {
        return z + 1;
      }
      // Going down one level needs a step under the current position or under the destination,
      // which is at z-2.
      if (isWalkable(nx, ny, z - 1) && (IsStep(x, y, z - 1) || IsStep(nx, ny, z - 2))) {
        return z - 1;
      }
      return -1;
    }

    static bool IsStep(int x, int y, int z) {
      // The z >= 0 guard covers the z-1 and z-2 calls. x and y are in range because each call
      // follows a successful isWalkable on the current or target cell.
      return z >= 0 && UiManager.main.mapChips[x + y * Main.MAP_SIZE_X + z * MAP_SIZE].isGroundStep();
    }

    /// <summary>
    /// ルートを空にする
    /// </summary>
    public static void ClearRoute(int type) {
      Array.Fill(directions[type], (sbyte)-1);
    }

    /// <summary>
    /// ゴールへ向かう向きを返す（なし:-1）
    /// </summary>
    public static int GetDirection(int type, int x, int y, int z) {
      if (x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || z < 0 || z >= Main.MAP_SIZE_Z) {
        return -1;
      }
      return directions[type][x + y * Main.MAP_SIZE_X + z * MAP_SIZE];
    }

    /// <summary>
    /// ルートで次に進むチップを返す（ゴールでは同じ位置、ルート外はx=-1）
    /// </summary>
    public static Vector3 GetNextPos(int type, int x, int y, int z) {
      int d = GetDirection(type, x, y, z);
      // At the goal the walker stays put instead of stepping in the goal's facing direction.
      if (d >= 0 && x + y * Main.MAP_SIZE_X + z * MAP_SIZE == goals[type]) {
        return new Vector3(x, y, z);
      }
      // The move is checked again with GetNextZ, so a map that changed since SetRoute gives
      // (-1,-1,-1) instead of a step onto an unwalkable chip.
      int nz = d < 0 ? -1 : GetNextZ(x, y, z, x + DX[d], y + DY[d]);
      return nz < 0 ? new Vector3(-1, -1, -1) : new Vector3(x + DX[d], y + DY[d], nz);
    }
  }
}

