/*
 * Saves a fixed array of 256 placed-building records for each map as a binary file in the
 * persistent data folder. Init fills every slot with an empty record that carries its own index.
 * LoadFromLocal resets the slots and then overwrites them in order from the file, and
 * SaveToLocalSync writes all slots. A slot whose level is 0 counts as free for GetUseableIndex.
 */
using System.IO;
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// マップに配置した建物を管理する。pb_&lt;マップ番号&gt;.bytesに保存する
  /// </summary>
  public static class PutBuildingManager {
    public static PutBuilding[] putBuildings = new PutBuilding[256];

    static string FilePath(int mapNumber) {
      return Path.Combine(Application.persistentDataPath, "pb_" + mapNumber + ".bytes");
    }

    /// <summary>配置建物を保存する</summary>
    public static void SaveToLocalSync() {
      // Slots start null, so Init or LoadFromLocal must have run first. Each slot writes four
      // Int32 values, 16 bytes, in the order mci, level, maxLevel, workerIndex; pbi is not written
      // because it equals the slot position.
      using (BinaryWriter bw = new BinaryWriter(new FileStream(FilePath(BaseInfoManager.mapNumber), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
        foreach (PutBuilding pb in putBuildings) {
          bw.Write(pb.mci);
          bw.Write(pb.level);
          bw.Write(pb.maxLevel);
          bw.Write(pb.workerIndex);
        }
      }
    }

    /// <summary>配置建物を空で作る</summary>
    public static void Init(Main main) {
      for (int i = 0; i < putBuildings.Length; i++) {
        putBuildings[i] = new PutBuilding { pbi = i };
      }
    }

    /// <summary>マップの配置建物を読み込む（ファイルが無ければ空）</summary>
    public static void LoadFromLocal(int mapNumber) {
      Init(null);
      if (!File.Exists(FilePath(mapNumber))) {
        return;
      }
      using (BinaryReader br = new BinaryReader(new FileStream(FilePath(mapNumber), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
        // Reading stops at a truncated final record or after 256 records; slots that are not read
        // keep the empty values from Init.
        for (int i = 0; i < putBuildings.Length && br.BaseStream.Position + 16 <= br.BaseStream.Length; i++) {
          PutBuilding pb = putBuildings[i];
          pb.mci = br.ReadInt32();
          pb.level = br.ReadInt32();
          pb.maxLevel = br.ReadInt32();
          pb.workerIndex = br.ReadInt32();
        }
      }
    }

    /// <summary>空いている配置建物インデックス（1から。255はマップファイルで使えない）を返す</summary>
    public static int GetUseableIndex() {
      // Slot 0 and the last slot, 255, are never handed out, and 0 is returned when no slot in
      // between is free.
      for (int i = 1; i < putBuildings.Length - 1; i++) {
        if (putBuildings[i].level == 0) {
          return i;
        }
      }
      return 0;
    }
  }
}
