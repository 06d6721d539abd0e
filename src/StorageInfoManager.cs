/*
 * Keeps owned counts for every storage item in a table indexed by type, then number, and saves
 * each type to its own binary file. Clear builds the table from fresh zeroed entries, and Init
 * rebuilds it before laying over whatever each type's file holds, so Init must run before counts
 * are read or saved. Get hands out the live entries, which callers change directly and then write
 * back per type with one of the save methods.
 */
using System.IO;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 倉庫の所持数を管理する。種類毎にstg_&lt;type&gt;.bytesに保存する
  /// </summary>
  public static class StorageInfoManager {
    public const int TYPE_BUILDING = 3;
    public const int TYPE_TREE = 4;
    public const int TYPE_CHARA = 7;
    const int OTHER_SIZE = 10;
    /// <summary>
    /// Slot 0 is an empty array and slots 1 to 9 hold one entry per item number, so valid types are
    /// 1 to 9. Get throws IndexOutOfRangeException outside that range or past a type's size.
    /// </summary>
    public static StorageInfo[][] storageInfosList = new StorageInfo[10][];
    public static StorageInfo[] buildingStorageInfos;
    public static StorageInfo[] treeStorageInfos;

    static StorageInfoManager() {
      Clear();
    }

    static void Clear() {
      storageInfosList[0] = new StorageInfo[0];
      for (int t = 1; t < storageInfosList.Length; t++) {
        // Buildings get 46 entries, trees 35 and every other type 10, and entry i always has
        // number i.
        StorageInfo[] infos = new StorageInfo[t == TYPE_BUILDING ? 46 : (t == TYPE_TREE ? 35 : OTHER_SIZE)];
        for (int i = 0; i < infos.Length; i++) {
          infos[i] = new StorageInfo { type = t, number = i };
        }
        storageInfosList[t] = infos;
      }
      // Clear replaces the arrays, so these aliases are reassigned each time to keep pointing at
      // the current table.
      buildingStorageInfos = storageInfosList[TYPE_BUILDING];
      treeStorageInfos = storageInfosList[TYPE_TREE];
    }

    static string FilePath(int type) {
      return Path.Combine(Application.persistentDataPath, "stg_" + type + ".bytes");
    }

    /// <summary>
    /// 全種類の倉庫を読み込む（ファイルが無い種類は0）
    /// </summary>
    public static async UniTask Init() {
      Clear();
      for (int t = 1; t < storageInfosList.Length; t++) {
        // A type with no file keeps the zeroed entries made by Clear.
        if (!File.Exists(FilePath(t))) {
          continue;
        }
        StorageInfo[] infos = storageInfosList[t];
        using (BinaryReader br = new BinaryReader(new FileStream(FilePath(t), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
          // Each record is three 4-byte integers, so the file length divided by 12 gives the
          // record count, capped at the table size. A 120-byte tree file fills entries 0 to 9 and
          // leaves 10 to 34 at zero, and a trailing partial record is ignored.
          long n = System.Math.Min(br.BaseStream.Length / 12, infos.Length);
          for (int i = 0; i < n; i++) {
            infos[i].count = br.ReadInt32();
            infos[i].total = br.ReadInt32();
            infos[i].stackIndex = br.ReadInt32();
          }
        }
      }
    }

    /// <summary>
    /// 種類・番号の倉庫情報を返す
    /// </summary>
    public static StorageInfo Get(int type, int number) {
      return storageInfosList[type][number];
    }

    static byte[] Pack(int type) {
      MemoryStream ms = new MemoryStream();
      using (BinaryWriter bw = new BinaryWriter(ms)) {
        // Writes every entry of the type in number order, 12 bytes each, so a building file is 46
        // × 12 = 552 bytes, the layout Init reads back.
        foreach (StorageInfo info in storageInfosList[type]) {
          bw.Write(info.count);
          bw.Write(info.total);
          bw.Write(info.stackIndex);
        }
      }
      return ms.ToArray();
    }

    /// <summary>
    /// 種類の倉庫を非同期で保存する
    /// </summary>
    public static async UniTask SaveToLocal(int type) {
      byte[] data = Pack(type);
      // FileMode.Create truncates an existing file, so each save replaces the whole type.
      using (FileStream fs = new FileStream(FilePath(type), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
        await fs.WriteAsync(data, 0, data.Length);
      }
    }

    /// <summary>
    /// 種類の倉庫を保存する
    /// </summary>
    public static void SaveToLocalSync(int type) {
      // Writes the same bytes as SaveToLocal, but synchronously; StorageStackManager.Save uses
      // this one.
      byte[] data = Pack(type);
      using (FileStream fs = new FileStream(FilePath(type), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
        fs.Write(data, 0, data.Length);
      }
    }
  }
}
