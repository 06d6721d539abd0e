/*
 * Registry of characters under ids that keep increasing. Add builds each GameObject from coPrefab
 * with a sprite from the map sprite dictionary. Between Start and Stop, Update moves every free
 * character one cell per second of accumulated time, along the enter-to-main route or else
 * randomly to a walkable neighbour. Adding or removing a beast saves the map in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class CharacterManager {
    public static Dictionary<int, Character> characters = new Dictionary<int, Character>();
    static int nextId;
    static bool isWalking;
    static float walkTime;
    /// <summary>
    /// Indexed by direction 0 to 3: +x, +y, -x, -y. The same number picks the sprite direction.
    /// </summary>
    static readonly int[] DX = { 1, 0, -1, 0 };
    static readonly int[] DY = { 0, 1, 0, -1 };

    /// <summary>
    /// キャラを作成してマップに配置し、登録する
    /// </summary>
    public static Character Add(int charaType, int detailNo, int x, int y, int z, int number, int direction, Main main) {
      Character c = new Character { charaType = charaType, detailNo = detailNo, number = number, direction = direction };
      c.go = GameObject.Instantiate(main.coPrefab);
      c.go.SetActive(true);
      SetSprite(c, main);
      c.SetGamePos(x, y, z);
      // Ids are never reused, so removing one leaves a gap.
      characters.Add(nextId++, c);
      return c;
    }

    static void SetSprite(Character c, Main main) {
      // Beasts use TYPE_BEAST sprites and all others TYPE_CHARA, always frame 0 with zero chip
      // fields in the key.
      int type = c.charaType == Character.BEAST_TYPE || c.charaType == Character.BEAST_OTHER_YASHA ? MapObject.TYPE_BEAST : MapObject.TYPE_CHARA;
      main.mapSprites.TryGetValue(type + "_" + c.number + "_" + c.direction + "_0_0_0_0", out Sprite s);
      c.go.GetComponent<SpriteRenderer>().sprite = s;
    }

    /// <summary>
    /// 魔獣をマップに配置する
    /// </summary>
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
      Add(Character.BEAST_TYPE, 0, x, y, z, number, direction, main);
      if (main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>
    /// 歩行を開始する
    /// </summary>
    public static void Start() {
      isWalking = true;
    }

    /// <summary>
    /// 歩行を停止する
    /// </summary>
    public static void Stop() {
      isWalking = false;
    }

    /// <summary>
    /// 止まっていないキャラを1秒に1チップ、散歩中はルートに沿って、他は歩ける隣へランダムに歩かせる
    /// </summary>
    public static void Update(float dTime, Main main) {
      if (!isWalking) {
        return;
      }
      walkTime += dTime;
      if (walkTime < 1) {
        return;
      }
      // Reset to 0, not reduced, so there is at most one step per second: 50 frames of 0.02 s in
      // the console host.
      walkTime = 0;
      foreach (Character c in characters.Values) {
        if (c.isStop) {
          continue;
        }
        // Positions are truncated to whole cells before neighbours are tested.
        int x = (int)c.gamePos.x, y = (int)c.gamePos.y, z = (int)c.gamePos.z;
        if (c.isWalkRoute) {
          Vector3 next = RouteManager.GetNextPos(RouteManager.TYPE_ENTER_TO_MAIN, x, y, z);
          // When the route ends, the same tick falls through to a random step.
          c.isWalkRoute = next.x >= 0 && next != c.gamePos; // ゴールかルート外で散歩を終える
          if (c.isWalkRoute) {
            c.direction = RouteManager.GetDirection(RouteManager.TYPE_ENTER_TO_MAIN, x, y, z);
            SetSprite(c, main);
            c.SetGamePos(next.x, next.y, next.z);
            continue;
          }
        }
        List<int> ds = new List<int>();
        for (int d = 0; d < 4; d++) {
          if (RouteManager.isWalkable(x + DX[d], y + DY[d], z)
            && (c.charaType != Character.BEAST_TYPE || !MapManager.isStandAt(MapManager.ToMci(new Vector3(x + DX[d], y + DY[d], z))))) { // 魔獣は入り口・散歩先・他の魔獣の位置に入らない（マップに保存できない）
            ds.Add(d);
          }
        }
        if (ds.Count > 0) {
          // Picks uniformly among the allowed directions. With none allowed, the character stays
          // and keeps its sprite.
          c.direction = ds[Random.Range(0, ds.Count)];
          SetSprite(c, main);
          c.SetGamePos(x + DX[c.direction], y + DY[c.direction], z);
        }
      }
    }

    /// <summary>
    /// キャラを削除する
    /// </summary>
    public static void Remove(Character chara) {
      foreach (KeyValuePair<int, Character> p in characters) {
        if (p.Value == chara) {
          characters.Remove(p.Key);
          // Leaving the loop right after Remove avoids continuing to enumerate a changed
          // dictionary.
          break;
        }
      }
      Object.Destroy(chara.go);
      if (chara.charaType == Character.BEAST_TYPE && UiManager.main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }

    /// <summary>
    /// 全キャラを移動する
    /// </summary>
    public static void MoveAll(int x, int y, int z) {
      foreach (Character c in characters.Values) {
        c.SetGamePos(c.gamePos.x + x, c.gamePos.y + y, c.gamePos.z + z);
      }
    }

    /// <summary>
    /// 全キャラを削除する
    /// </summary>
    public static void DeleteAll() {
      // Unlike Remove, no map save happens here.
      foreach (Character c in characters.Values) {
        Object.Destroy(c.go);
      }
      characters.Clear();
    }
  }
}
