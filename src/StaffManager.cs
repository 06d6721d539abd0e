/*
 * Loads staff records from staff.bytes, unlocks staff by shrine level, places a character for each
 * staff member that lacks one, and runs timed level-ups, saving the whole list after each change.
 * Init rebuilds staffMasters with three entries and sets main, which FindWalkable, PlaceStaffs and
 * the list UI need, so it must run first. A staff record's staffNumber is used as an index into
 * staffMasters, while characters refer to staff by their position in staffs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 職員の管理
  /// </summary>
  public static class StaffManager {
    static Main main;
    static List<GameObject> plates = new List<GameObject>();
    public static List<StaffInfo> staffs = new List<StaffInfo>();
    public static List<StaffMaster> staffMasters = new List<StaffMaster>();

    /// <summary>
    /// staff.bytesとマスターを読む
    /// </summary>
    public static async UniTask Init(Main main) {
      StaffManager.main = main;
      staffMasters = new List<StaffMaster> {
        new StaffMaster { number = 1, staffType = 0, unlockLevel = 1 },
        new StaffMaster { number = 2, staffType = 0, unlockLevel = 5 },
        new StaffMaster { number = 3, staffType = 1, unlockLevel = 10 },
      };
      staffs = new List<StaffInfo>();
      // A missing file leaves the staff list empty.
      string path = Path.Combine(Application.persistentDataPath, "staff.bytes");
      if (!File.Exists(path)) {
        return;
      }
      using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
        BinaryReader br = new BinaryReader(fs);
        // Each record is 28 bytes: four Int32 values followed by the end time as Int64 ticks. A
        // truncated final record makes the reader throw.
        while (fs.Position < fs.Length) {
          // Ticks are read back as UTC, so comparisons with DateTime.UtcNow in Update are
          // consistent.
          staffs.Add(new StaffInfo { staffNumber = br.ReadInt32(), level = br.ReadInt32(), maxLevel = br.ReadInt32(), isLevelUp = br.ReadInt32(), levelUpEnd = new DateTime(br.ReadInt64(), DateTimeKind.Utc) });
        }
      }
    }

    static void Save() {
      using (FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, "staff.bytes"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
        BinaryWriter bw = new BinaryWriter(fs);
        foreach (StaffInfo s in staffs) {
          bw.Write(s.staffNumber);
          bw.Write(s.level);
          bw.Write(s.maxLevel);
          bw.Write(s.isLevelUp);
          bw.Write(s.levelUpEnd.Ticks);
        }
      }
    }

    /// <summary>
    /// キャラのいない歩ける場所をbaseZから上下に探す
    /// </summary>
    public static bool FindWalkable(out int x, out int y, out int z) {
      for (int d = 0; d < Main.MAP_SIZE_Z * 2; d++) {
        // d = 0, 1, 2, 3, 4 gives z offsets 0, -1, +1, -2, +2 around baseZ; isWalkable rejects any
        // z outside the map.
        z = main.baseZ + (d % 2 == 0 ? d / 2 : -(d + 1) / 2);
        for (y = 0; y < Main.MAP_SIZE_Y; y++) {
          for (x = 0; x < Main.MAP_SIZE_X; x++) {
            // Scans y and then x, so the nearest level wins first, then the smallest y, then the
            // smallest x.
            if (main.mapChips != null && RouteManager.isWalkable(x, y, z) && !isOccupied(new Vector3(x, y, z))) {
              return true;
            }
          }
        }
      }
      // Out parameters must be assigned before returning; zeros mean no chip was found.
      x = y = z = 0;
      return false;
    }

    static bool isOccupied(Vector3 pos) {
      // Compares each character's gamePos exactly with the candidate chip.
      foreach (Character c in CharacterManager.characters.Values) {
        if (c.gamePos == pos) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// 神社レベルまでの職員を解放し、キャラのいない職員をマップに置く
    /// </summary>
    public static async UniTask UnlockByJinjaLevel(int jinjaLv) {
      for (int i = 0; i < staffMasters.Count; i++) {
        // staffNumber stores the master index i, not the master's number field; indexes already
        // present are skipped, so each master is added at most once.
        if (staffMasters[i].unlockLevel <= jinjaLv && !staffs.Exists(s => s.staffNumber == i)) {
          // New staff start at level 1 with a maximum of 15 and no level-up running.
          staffs.Add(new StaffInfo { staffNumber = i, level = 1, maxLevel = 15 });
        }
      }
      // Saved even when nothing was added.
      Save();
      PlaceStaffs();
    }

    /// <summary>
    /// キャラのいない職員をマップの歩ける場所に置く
    /// </summary>
    public static void PlaceStaffs() {
      for (int i = 0; i < staffs.Count; i++) {
        bool has = false;
        foreach (Character c in CharacterManager.characters.Values) {
          // Characters identify a staff member by a detailNo equal to that member's position in
          // staffs.
          has |= c.charaType == Character.STAFF_TYPE && c.detailNo == i;
        }
        // When no free walkable chip exists, the staff member stays unplaced until the next call.
        if (!has && FindWalkable(out int x, out int y, out int z)) {
          // The master's number selects the character's graphics, and i is passed as the detail
          // number.
          CharacterManager.Add(Character.STAFF_TYPE, i, x, y, z, staffMasters[staffs[i].staffNumber].number, 0, main);
        }
      }
    }

    /// <summary>
    /// 職員一覧を表示する
    /// </summary>
    public static void StartParts() {
      main.staffListParts.SetActive(true);
      for (int i = 0; i < staffs.Count; i++) {
        GameObject p = GameObject.Instantiate(main.staffListPlatePrefab);
        p.name = "staff_" + i;
        p.transform.SetParent(main.staffListView.transform);
        p.SetActive(true);
        p.GetComponent<Text>().text = "Lv " + staffs[i].level + "/" + staffs[i].maxLevel;
        // plates stays aligned by index with staffs, which Update relies on when it rewrites the
        // level text.
        plates.Add(p);
      }
    }

    /// <summary>
    /// 職員一覧を閉じる
    /// </summary>
    public static void EndParts() {
      foreach (GameObject p in plates) {
        GameObject.Destroy(p);
      }
      plates.Clear();
      main.staffListParts.SetActive(false);
    }

    /// <summary>
    /// 職員のレベルアップを始める（特殊型は石を払う。石が足りない・最大レベル・レベルアップ中なら何もしない）
    /// </summary>
    public static void StartLevelUp(int index) {
      StaffInfo s = staffs[index];
      // Normal staff (type 0) cost no stones; other types cost GetLevelUpStoneNum, which returns
      // 1.
      int stone = staffMasters[s.staffNumber].staffType == 0 ? 0 : (int)MaterialManager.GetLevelUpStoneNum();
      // Refuses at max level, during a running level-up, or when stones are short; nothing is paid
      // or saved in those cases.
      if (s.level >= s.maxLevel || s.isLevelUp == FlagManager.ON || FlagManager.GetStone() < stone) {
        return;
      }
      FlagManager.SetStone(FlagManager.GetStone() - stone);
      // Stones are deducted and saved before the staff record changes.
      FlagManager.CheckAndSaveSync();
      s.isLevelUp = FlagManager.ON;
      // The duration uses the level after the rise: going from level 2 to 3 takes 3 * 60 = 180
      // seconds.
      s.levelUpEnd = DateTime.UtcNow + MaterialManager.GetLevelUpTime(s.level + 1);
      Save();
    }

    /// <summary>
    /// 時間の過ぎたレベルアップを終える
    /// </summary>
    public static async UniTask Update(float dTime) {
      bool changed = false;
      foreach (StaffInfo s in staffs) {
        // End times are compared in UTC, so a level-up that finished while the app was closed
        // completes on the first Update after loading.
        if (s.isLevelUp == FlagManager.ON && s.levelUpEnd <= DateTime.UtcNow) {
          // Math.Min keeps the level at or below maxLevel.
          s.level = Math.Min(s.level + 1, s.maxLevel);
          s.isLevelUp = FlagManager.OFF;
          changed = true;
        }
      }
      if (changed) {
        Save();
        for (int i = 0; i < plates.Count; i++) { // 一覧の表示中なら、レベルを表示し直す
          // Relies on plates[i] matching staffs[i], as StartParts builds them.
          plates[i].GetComponent<Text>().text = "Lv " + staffs[i].level + "/" + staffs[i].maxLevel;
        }
      }
    }
  }
}
