/*
 * Runs a battle: staff are stopped and lined up beside a walkable cell, one enemy is placed on it,
 * and once per second of accumulated time it takes damage equal to the sum of staff levels, with
 * at least 1. When it is defeated, event 0 raises the shrine level and any other event raises that
 * event's level. Either way the result is saved and a new enemy with 10 times the new level in
 * life is spawned. The expected order is StartStaffToBattle, which sets ex, ey and ez, then
 * InitBattleData, InitEnemyLife, EnterEnemy, then Update each frame, with ReturnStaffFromBattle
 * putting the staff back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using KanKikuchi.AudioManager;

namespace JinjaW {
  /// <summary>
  /// 職員と敵の戦闘
  /// </summary>
  public static class BattleManager {
    /// <summary>
    /// The speed window picks from these by index.
    /// </summary>
    public static int[] battleSpeeds = { 1, 2, 4, 8 };
    public static int enemyLevel;
    /// <summary>
    /// ex, ey and ez are the enemy cell found by StartStaffToBattle and reused by EnterEnemy.
    /// </summary>
    static int eventNumber, life, maxLife, ex, ey, ez;
    static float timer;
    static Character enemy;
    /// <summary>
    /// Each staff character's position before the battle, restored by ReturnStaffFromBattle.
    /// </summary>
    static Dictionary<Character, Vector3> homes = new Dictionary<Character, Vector3>();

    /// <summary>
    /// 職員を止めて敵の前に並べる
    /// </summary>
    public static void StartStaffToBattle() {
      if (!StaffManager.FindWalkable(out ex, out ey, out ez)) {
        // With no walkable cell, the fallback puts both x and y at MAP_SIZE_X / 2 on baseZ.
        ex = ey = Main.MAP_SIZE_X / 2;
        ez = UiManager.main.baseZ;
      }
      homes.Clear();
      int k = 0;
      foreach (Character c in CharacterManager.characters.Values) {
        if (c.charaType == Character.STAFF_TYPE) {
          homes[c] = c.gamePos;
          c.isStop = true;
          // Staff stand two cells right of the enemy and two cells apart in y: k=0 at ey, k=1 at
          // ey+2.
          c.SetGamePos(ex + 2, ey + k * 2, ez);
          k++;
        }
      }
    }

    /// <summary>
    /// 戦闘のデータを初期化する
    /// </summary>
    public static void InitBattleData(int eventNumber) {
      BattleManager.eventNumber = eventNumber;
      timer = 0;
    }

    /// <summary>
    /// レベルから敵の体力を決める
    /// </summary>
    public static void InitEnemyLife(int level, int eventNumber) {
      enemyLevel = level;
      // For example, level 3 gives 30 life.
      life = maxLife = 10 * level;
    }

    public static int GetEnemyIndex(int level, int eventNumber) {
      return 0;
    }

    /// <summary>
    /// 敵を出す
    /// </summary>
    public static void EnterEnemy(int index) {
      Main main = UiManager.main;
      enemy = CharacterManager.Add(Character.BEAST_OTHER_YASHA, index, ex, ey, ez, 2, 0, main);
      enemy.isStop = true;
      if (main.mapSprites.TryGetValue("6_2_0_0_0_0_0", out Sprite s)) {
        enemy.go.GetComponent<SpriteRenderer>().sprite = s;
      }
      SetLifeBar();
    }

    static void SetLifeBar() {
      GameObject bar = UiManager.main.enemyLifeBar;
      bar.GetComponent<Text>().text = life + "/" + maxLife;
      // The bar's width scales to 100 at full life: 15/30 gives 50.
      bar.GetComponent<RectTransform>().sizeDelta = new Vector2(100f * life / maxLife, bar.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// 毎秒、職員が攻撃する。倒したらレベルを上げて次の敵を出す
    /// </summary>
    public static async UniTask Update(float dTime) {
      timer += dTime;
      if (enemy == null || timer < 1) {
        return;
      }
      // Subtracting 1 keeps the leftover time, but only one attack happens per call even if timer
      // is 2 or more.
      timer -= 1;
      int damage = 0;
      foreach (StaffInfo s in StaffManager.staffs) {
        damage += s.level;
      }
      // Staff at levels 2 and 3 deal 5. With no staff, 1 is still dealt, and life never drops
      // below 0.
      life = Math.Max(0, life - Math.Max(1, damage));
      SEManager.Instance.Play(Main.seKeys[Main.SE_INDEX_DAMAGE_1]);
      SetLifeBar();
      if (life > 0) {
        return;
      }
      SEManager.Instance.Play(Main.seKeys[Main.SE_INDEX_WIN_1]);
      int level;
      if (eventNumber == 0) {
        level = BaseInfoManager.jinjaLv + 1;
        BaseInfoManager.SetLevel(level);
        // The new level is saved before the awaited unlock, so the code after the await runs
        // later.
        BaseInfoManager.CheckAndSaveSync();
        UiManager.main.battleLevelUpPlate.SetActive(true);
        SEManager.Instance.Play(Main.seKeys[Main.SE_INDEX_LEVELUP_1]);
        await StaffManager.UnlockByJinjaLevel(level);
        BaseInfoManager.SetWorker(WorkerManager.GetWorkerNum());
        BaseInfoManager.SetWorkerMax(WorkerManager.GetMaxWorkerNum());
      } else {
        level = enemyLevel + 1;
        FlagManager.SetEventLevel(eventNumber, level);
        FlagManager.SetGeneEventNumber(eventNumber);
        FlagManager.CheckAndSaveSync();
        BaseInfoManager.geneLevel = level;
        BaseInfoManager.CheckAndSaveSync();
      }
      DeleteEnemyAll();
      InitEnemyLife(level, eventNumber);
      EnterEnemy(GetEnemyIndex(level, eventNumber));
    }

    /// <summary>
    /// 敵を消す
    /// </summary>
    public static void DeleteEnemyAll() {
      if (enemy != null) {
        CharacterManager.Remove(enemy);
        enemy = null;
      }
    }

    /// <summary>
    /// 戦闘の魔獣をすべて消す
    /// </summary>
    public static void DeleteBeastAll() {
      // A copy is iterated because Remove changes the dictionary.
      foreach (Character c in new List<Character>(CharacterManager.characters.Values)) {
        if (c.charaType == Character.BEAST_OTHER_YASHA) {
          CharacterManager.Remove(c);
        }
      }
    }

    /// <summary>
    /// 職員を元の場所に戻して歩かせる
    /// </summary>
    public static void ReturnStaffFromBattle() {
      foreach (KeyValuePair<Character, Vector3> h in homes) {
        h.Key.SetGamePos(h.Value.x, h.Value.y, h.Value.z);
        h.Key.isStop = false;
      }
      // After the staff move back and walk again, the map is emptied so a later battle starts
      // fresh.
      homes.Clear();
    }
  }
}
