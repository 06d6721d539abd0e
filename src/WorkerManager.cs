/*
 * Keeps building level-up jobs for every map in one list, each as (map, building index, end time
 * in UTC ticks), and saves them to worker.bytes in the persistent data path. StartWork checks the
 * building, charges prayer or coin, appends a job and saves both this file and the buildings.
 * Update finishes only the current map's due jobs, raising their levels and dropping their
 * entries. Free workers are the maximum minus the jobs whose end is still ahead, so a finished job
 * on another map frees its worker before it is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 大工(建物のレベルアップ作業)の管理
  /// </summary>
  public static class WorkerManager {
    static Main main;
    static List<(int map, int pbi, long end)> works = new List<(int, int, long)>();
    static List<GameObject> timePlates = new List<GameObject>();

    public static void Init(Main main) {
      WorkerManager.main = main;
    }

    /// <summary>
    /// worker.bytesから作業中の一覧を読む
    /// </summary>
    public static async UniTask LoadFromLocal() {
      works.Clear();
      string path = Path.Combine(Application.persistentDataPath, "worker.bytes");
      if (!File.Exists(path)) {
        return;
      }
      using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
        BinaryReader br = new BinaryReader(fs);
        // Reads 16-byte records (int32 map, int32 pbi, int64 end) until the end of the file, the
        // layout Save writes; a missing file leaves the list empty.
        while (fs.Position < fs.Length) {
          works.Add((br.ReadInt32(), br.ReadInt32(), br.ReadInt64()));
        }
      }
    }

    static void Save() {
      using (FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, "worker.bytes"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
        BinaryWriter bw = new BinaryWriter(fs);
        foreach (var w in works) {
          bw.Write(w.map);
          bw.Write(w.pbi);
          bw.Write(w.end);
        }
      }
    }

    /// <summary>
    /// 空いている大工の数
    /// </summary>
    public static int GetWorkerNum() {
      // Example: jinjaLv 25 gives 1 + 25/10 = 3 workers, and with two jobs still running 1 is
      // free. Max keeps the result at 0 or more.
      return Math.Max(0, GetMaxWorkerNum() - works.FindAll(w => w.end > DateTime.UtcNow.Ticks).Count); // 終わった作業の大工は、他のマップのものでも空いている
    }

    /// <summary>
    /// 大工の最大数
    /// </summary>
    public static int GetMaxWorkerNum() {
      return 1 + BaseInfoManager.jinjaLv / 10;
    }

    /// <summary>
    /// 作業時間の表示を消す
    /// </summary>
    public static void ClearTimePlate() {
      foreach (GameObject p in timePlates) {
        GameObject.Destroy(p);
      }
      timePlates.Clear();
    }

    /// <summary>
    /// その建物が作業中か
    /// </summary>
    public static bool isWorking(int mapNumber, int pbi) {
      // A job counts here until Update removes it, even after its end time has passed.
      return works.Exists(w => w.map == mapNumber && w.pbi == pbi);
    }

    /// <summary>
    /// 建物のレベルアップ作業を始め、費用を払う（最大レベル・作業中・空いている大工がいない・費用が足りない時は何もしない）
    /// </summary>
    public static void StartWork(MapChip mc) {
      PutBuilding pb = PutBuildingManager.putBuildings[mc.pbi];
      if (pb.level >= pb.maxLevel || isWorking(BaseInfoManager.mapNumber, mc.pbi) || GetWorkerNum() == 0) {
        return;
      }
      int mn = (int)MaterialManager.GetLevelUpMaterialNum(pb.level + 1, mc.mo.mog.grade);
      if (mn > (mc.mo.mog.GetMaterialType() == MaterialOriginGrowth.MATERIAL_TYPE_PRAYER ? BaseInfoManager.prayer : BaseInfoManager.coin)) {
        return;
      }
      if (mc.mo.mog.GetMaterialType() == MaterialOriginGrowth.MATERIAL_TYPE_PRAYER) {
        BaseInfoManager.SetPrayer(BaseInfoManager.prayer - mn);
      } else {
        BaseInfoManager.SetCoin(BaseInfoManager.coin - mn);
      }
      BaseInfoManager.CheckAndSaveSync();
      // The end is now plus the next level's work time, kept in UTC ticks to match the comparisons
      // in GetWorkerNum and Update.
      works.Add((BaseInfoManager.mapNumber, mc.pbi, (DateTime.UtcNow + MaterialManager.GetLevelUpTime(pb.level + 1)).Ticks));
      Save();
      // workerIndex is the job's 1-based position in works, with 0 meaning no job. Update rewrites
      // it as i + 1 because removals shift positions.
      pb.workerIndex = works.Count; // 再起動の直後も、作業中の建物は削除できないよう保存する
      PutBuildingManager.SaveToLocalSync();
      BaseInfoManager.SetWorker(GetWorkerNum());
    }

    /// <summary>
    /// 今のマップの作業で終わったものの建物のレベルを上げ、大工を空ける
    /// </summary>
    public static async UniTask Update(float dTime) {
      bool changed = false;
      // Going backwards lets RemoveAt(i) run without skipping entries.
      for (int i = works.Count - 1; i >= 0; i--) {
        if (works[i].map != BaseInfoManager.mapNumber) {
          continue;
        }
        PutBuilding pb = PutBuildingManager.putBuildings[works[i].pbi];
        if (works[i].end > DateTime.UtcNow.Ticks) {
          if (pb != null) {
            pb.workerIndex = i + 1;
          }
          continue;
        }
        if (pb != null) {
          pb.level = Math.Min(pb.level + 1, pb.maxLevel);
          pb.workerIndex = 0;
          PutBuildingManager.SaveToLocalSync();
          MapManager.CalcPower();
        }
        works.RemoveAt(i);
        changed = true;
      }
      if (changed) {
        Save();
      }
      BaseInfoManager.SetWorker(GetWorkerNum());
    }
  }
}
