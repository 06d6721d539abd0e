/*
 * Keeps one grid square GameObject for each x,y cell of the map, all placed at a single height. A
 * square is shown only when display is on and the chip at that height is empty. SetRedRect tints
 * the squares under an object's footprint and forces them visible; ClearRedRect turns them white
 * again and reapplies normal visibility. Init must run first, because Place reads main and the
 * rect array.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 編集モードの方眼（x,y毎に1つ、高さz）を管理する
  /// </summary>
  public static class MapRect {
    static Main main;
    /// <summary>
    /// Indexed as x + y * MAP_SIZE_X, the same as one layer of main.mapChips.
    /// </summary>
    static GameObject[] rects = new GameObject[Main.MAP_SIZE_X * Main.MAP_SIZE_Y];
    static List<GameObject> redRects = new List<GameObject>();
    static bool isDisp;
    static int rectZ;

    /// <summary>方眼を作る（非表示）</summary>
    public static async UniTask Init(Main m, int z) {
      main = m;
      for (int i = 0; i < rects.Length; i++) {
        // Only missing squares are instantiated, so calling Init again reuses the existing
        // objects.
        if (rects[i] == null) {
          rects[i] = GameObject.Instantiate(main.rectPrefab);
        }
      }
      Place(z);
    }

    static void Place(int z) {
      rectZ = z;
      for (int i = 0; i < rects.Length; i++) {
        int x = i % Main.MAP_SIZE_X;
        int y = i / Main.MAP_SIZE_X;
        rects[i].transform.position = Main.MapToWorld(x, y, z, Main.OBJ_RECT);
        // rects.Length equals one layer of chips, so i + z * rects.Length is the chip at the same
        // x,y on layer z.
        rects[i].SetActive(isDisp && main.mapChips[i + z * rects.Length].mo == null);
      }
    }

    /// <summary>方眼を高さzに置き、空のチップの上だけ表示する。編集モードでは編集後のマップを保存する</summary>
    public static void SetRectsZ(int z) {
      Place(z);
      if (main.currentMode == Main.EDIT_MODE) {
        MapManager.CalcPower();
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>方眼の表示・非表示を切り替える</summary>
    public static void ChangeRectDisp(bool disp) {
      isDisp = disp;
      Place(rectZ);
    }

    /// <summary>基準の高さをd変える（0～MAP_SIZE_Z-1）</summary>
    public static void ChangeBaseZ(int d) {
      // Clamped: baseZ 0 with d = -1 stays 0, and the top level stays MAP_SIZE_Z-1.
      main.baseZ = System.Math.Max(0, System.Math.Min(main.baseZ + d, Main.MAP_SIZE_Z - 1));
      Place(main.baseZ);
    }

    /// <summary>moをx,y,zに置いた時の範囲の方眼を赤くする</summary>
    public static void SetRedRect(MapObject mo, int x, int y, int z) {
      ClearRedRect();
      for (int cy = y; cy < y + mo.wy; cy++) {
        for (int cx = x; cx < x + mo.wx; cx++) {
          // Footprint cells that fall off the map are skipped rather than wrapped.
          if (0 <= cx && cx < Main.MAP_SIZE_X && 0 <= cy && cy < Main.MAP_SIZE_Y) {
            GameObject r = rects[cx + cy * Main.MAP_SIZE_X];
            r.GetComponent<SpriteRenderer>().color = Color.red;
            r.SetActive(true);
            redRects.Add(r);
          }
        }
      }
    }

    /// <summary>赤い方眼を元に戻す</summary>
    public static void ClearRedRect() {
      foreach (GameObject r in redRects) {
        r.GetComponent<SpriteRenderer>().color = Color.white;
      }
      redRects.Clear();
      // Place recomputes visibility, so squares that were red are hidden again if they sit over
      // occupied chips or if display is off.
      Place(rectZ);
    }
  }
}
