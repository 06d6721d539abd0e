/*
 * Simulates water flowing from placed sources across the map. SetWaterReserves traces one path of
 * chip indices per source, kept in flows, and marks each chip's step in waterReserves. Update then
 * reveals those paths one chip per tick while the state is on. Placing, moving or removing a
 * source changes sources, retraces the paths and saves the map in edit mode, while Start and Stop
 * switch the shown water and the state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class WaterManager {
    public const int STATE_OFF = 0;
    public const int STATE_ON = 1;
    const int MAP_SIZE = Main.MAP_SIZE_X * Main.MAP_SIZE_Y;
    const float SPREAD_TIME = 0.2f;
    public static int state;
    /// <summary>
    /// Holds, for each chip index, the 1-based step at which a flow reaches that chip, or 0 if none
    /// does. Where two flows cross, the source traced later wins.
    /// </summary>
    public static int[] waterReserves = new int[Main.MAP_SIZE_X * Main.MAP_SIZE_Y * Main.MAP_SIZE_Z];
    /// <summary>
    /// flows is rebuilt from sources in the same order, so once SetWaterReserves runs, flows[i] is
    /// the path of sources[i].
    /// </summary>
    static List<int[]> sources = new List<int[]>(); // direction, x, y, z
    static List<List<int>> flows = new List<List<int>>(); // 水源ごとの流れるチップ（流れる順）
    static List<GameObject> waters = new List<GameObject>();
    /// <summary>
    /// Counts the ticks shown so far; all flows share it, so they advance together.
    /// </summary>
    static int spreadCount;
    static float spreadTime;

    /// <summary>
    /// 初期化する
    /// </summary>
    public static void Init() {
      state = STATE_OFF;
      sources.Clear();
      flows.Clear();
      waters.Clear();
      Array.Clear(waterReserves);
    }

    /// <summary>
    /// 水を流し始める
    /// </summary>
    public static void Start(Main main) {
      Clear(main);
      state = STATE_ON;
      SetWaterReserves();
    }

    /// <summary>
    /// 水を止める
    /// </summary>
    public static void Stop(Main main) {
      state = STATE_OFF;
      Clear(main);
      Array.Clear(waterReserves);
    }

    /// <summary>
    /// 0.2秒ごとに各流れを1チップずつ広げて表示する
    /// </summary>
    public static void Update(float dTime, Main main) {
      if (state != STATE_ON) {
        return;
      }
      spreadTime += dTime;
      // Time left over past 0.2 seconds is dropped, so at most one step happens per frame.
      if (spreadTime < SPREAD_TIME) {
        return;
      }
      spreadTime = 0;
      foreach (List<int> flow in flows) {
        // Shorter flows stop growing while longer ones go on.
        if (spreadCount < flow.Count) {
          int mci = flow[spreadCount];
          GameObject go = GameObject.Instantiate(main.moPrefab);
          main.mapSprites.TryGetValue("1_2_0_0_0_0_0", out Sprite s);
          go.GetComponent<SpriteRenderer>().sprite = s;
          // Splits the chip index back into x, y and z, the inverse of x + y × MAP_SIZE_X + z ×
          // MAP_SIZE.
          go.transform.position = Main.MapToWorld(mci % Main.MAP_SIZE_X, mci / Main.MAP_SIZE_X % Main.MAP_SIZE_Y, mci / MAP_SIZE, Main.OBJ_WATER);
          go.SetActive(true);
          waters.Add(go);
        }
      }
      spreadCount++;
    }

    /// <summary>
    /// 水源を配置する
    /// </summary>
    public static void SetWaterSrc(int direction, int x, int y, int z, Main main) {
      if (MapManager.TakeMoving(x, y, z) is Vector3 o) { // 移動：元の水源を消す
        // Remove retraces the flows and saves by itself before the new source is added.
        Remove(GetWaterSrcIndex((int)o.x, (int)o.y, (int)o.z), main);
      }
      main.PutMapObject(MapObjects.mapObjects[MapObject.TYPE_ETC + "_" + MapObject.NUM_ETC_WATER_SRC + "_" + direction], x, y, z);
      sources.Add(new int[] { direction, x, y, z });
      SetWaterReserves();
      AnimationManager.ClearAnimationTargets();
      Save(main);
    }

    /// <summary>
    /// 各水源から向きの方へ、同じか低い高さへ流れる水をチップごとに求める
    /// </summary>
    public static void SetWaterReserves() {
      MapChip[] chips = UiManager.main.mapChips;
      Array.Clear(waterReserves);
      flows.Clear();
      foreach (int[] src in sources) {
        List<int> flow = new List<int>();
        flows.Add(flow);
        int d = src[0], x = src[1], y = src[2], z = src[3];
        while (true) {
          // Direction 0 steps +x, 1 steps +y, 2 steps -x and 3 steps -y.
          x += d == 0 ? 1 : d == 2 ? -1 : 0;
          y += d == 1 ? 1 : d == 3 ? -1 : 0;
          // Stops at the map edge or at an occupied chip on the current level.
          if (x < 0 || x >= Main.MAP_SIZE_X || y < 0 || y >= Main.MAP_SIZE_Y || chips[x + y * Main.MAP_SIZE_X + z * MAP_SIZE].mo != null) {
            break;
          }
          while (z > 0 && chips[x + y * Main.MAP_SIZE_X + (z - 1) * MAP_SIZE].mo == null) { // 下が空なら落ちる
            z--;
          }
          int mci = x + y * Main.MAP_SIZE_X + z * MAP_SIZE;
          // Water needs a floor: it stops at level 0 or when the chip below fails isGroundSea. A
          // source at (3,5,2) facing 0 adds (4,5,2) as step 1 only if (4,5,1) passes isGroundSea.
          if (z == 0 || !chips[mci - MAP_SIZE].isGroundSea()) {
            break;
          }
          flow.Add(mci);
          // The next step starts from the z it may have fallen to, so a flow can drop one level
          // after another.
          waterReserves[mci] = flow.Count;
        }
      }
    }

    /// <summary>
    /// 水源を削除する
    /// </summary>
    public static void Remove(int index, Main main) {
      // index must be valid. GetWaterSrcIndex returns -1 when nothing matches, and -1 here throws
      // ArgumentOutOfRangeException.
      int[] src = sources[index];
      main.RemoveMapObject(src[1], src[2], src[3]);
      sources.RemoveAt(index);
      SetWaterReserves();
      Save(main);
    }

    /// <summary>
    /// x,y,zにある水源の番号を返す（なし:-1）
    /// </summary>
    public static int GetWaterSrcIndex(int x, int y, int z) {
      return sources.FindIndex(s => s[1] == x && s[2] == y && s[3] == z);
    }

    /// <summary>
    /// 水源の位置を移動する
    /// </summary>
    public static void MoveWaterSrc(int x, int y, int z) {
      // Only the stored coordinates shift; flows and waterReserves keep the old paths until
      // SetWaterReserves runs.
      foreach (int[] s in sources) {
        s[1] += x;
        s[2] += y;
        s[3] += z;
      }
    }

    /// <summary>
    /// 水の表示を消す
    /// </summary>
    public static void Clear(Main main) {
      foreach (GameObject go in waters) {
        UnityEngine.Object.Destroy(go);
      }
      waters.Clear();
      // Resetting spreadCount starts the reveal again from each flow's first chip.
      spreadCount = 0;
    }

    /// <summary>
    /// 水源の一覧を空にする
    /// </summary>
    public static void ClearWaterSrc() {
      // Leaves waterReserves and the shown water objects as they are.
      sources.Clear();
      flows.Clear();
    }

    static void Save(Main main) {
      if (main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }
  }
}
