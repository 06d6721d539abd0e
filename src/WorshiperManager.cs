/*
 * Spawns a worshiper at the entrance once at least 3 seconds have passed since the last spawn, up
 * to 5 at once, while MapManager.objTypes[9] is above 0 and objTypes[0] is exactly 1. Once a
 * second it steps each worshiper along the main-to-shrine route. A worshiper whose next position
 * equals its own has arrived, so it gives coin and prayer, shows a label, plays a sound and is
 * removed. A worshiper for whom the route gives a negative x is also removed.
 */
using System.Collections.Generic;
using UnityEngine;
using KanKikuchi.AudioManager;

namespace JinjaW {
  public static class WorshiperManager {
    const float APPEAR_TIME = 3;
    const int MAX_NUM = 5;
    static List<Character> worshipers = new List<Character>();
    static float appearTime;
    static float walkTime;

    /// <summary>
    /// 参拝者を入り口から出し、神社へ歩かせ、ゴールでお供えさせる
    /// </summary>
    public static void Update(float dTime, Main main) {
      // Drops worshipers that CharacterManager no longer holds, so they stop counting toward the
      // cap of 5.
      worshipers.RemoveAll(w => !CharacterManager.characters.ContainsValue(w));
      appearTime += dTime;
      if (appearTime >= APPEAR_TIME && MapManager.objTypes[9] > 0 && MapManager.objTypes[0] == 1 && worshipers.Count < MAX_NUM) {
        appearTime = 0;
        Vector3 p = EnterManager.mapPos;
        Character c = CharacterManager.Add(Character.OTHER_TYPE, 0, (int)p.x, (int)p.y, (int)p.z, 1, EnterManager.direction, main);
        c.isStop = true;
        worshipers.Add(c);
      }
      walkTime += dTime;
      if (walkTime < 1) {
        return;
      }
      walkTime = 0;
      foreach (Character w in worshipers.ToArray()) {
        Vector3 p = w.gamePos;
        Vector3 next = RouteManager.GetNextPos(RouteManager.TYPE_MAIN_TO_SHRINE, (int)p.x, (int)p.y, (int)p.z);
        if (next == p) { // ゴールでお供え
          // Each offering is at least 1 coin and 1 prayer, even when addCoin or addPrayer is 0.
          int coin = System.Math.Max(1, MapManager.addCoin);
          BaseInfoManager.SetCoin(BaseInfoManager.coin + coin);
          BaseInfoManager.SetPrayer(BaseInfoManager.prayer + System.Math.Max(1, MapManager.addPrayer));
          SEManager.Instance.Play(Main.seKeys[Main.SE_INDEX_COIN_1]);
          LabelManager.Add("+" + coin, w.go.transform.position);
        }
        if (next == p || next.x < 0) {
          worshipers.Remove(w);
          CharacterManager.Remove(w);
        } else {
          w.SetGamePos(next.x, next.y, next.z);
        }
      }
    }

    /// <summary>
    /// 参拝者を全て削除する
    /// </summary>
    public static void DeleteAll() {
      foreach (Character w in worshipers) {
        CharacterManager.Remove(w);
      }
      worshipers.Clear();
    }
  }
}
