/*
 * Keeps, for each type and number, a last-in-first-out list of level pairs, and rewrites one file
 * after every push or pop. Each write also copies the list length into that item's
 * StorageInfo.stackIndex and saves that type's storage file, so the two files stay in step. Init
 * must run before Push, Pop or Peek, or the next save overwrites the file with only what is in
 * memory.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 倉庫に戻した建物のレベルを種類・番号毎のスタックで管理する。stack.bytesに保存する
  /// </summary>
  public static class StorageStackManager {
    static Dictionary<int, List<StorageStackInfo>> stacks = new Dictionary<int, List<StorageStackInfo>>();

    static string FilePath() {
      return Path.Combine(Application.persistentDataPath, "stack.bytes");
    }

    static List<StorageStackInfo> GetStack(int type, int number) {
      // Packs the pair into one integer. Type 3, number 5 gives 3 × 256 + 5 = 773, which Init
      // splits back with 773 / 256 = 3 and 773 % 256 = 5, so the round trip holds only for numbers
      // 0 to 255.
      int key = type * 256 + number;
      // A missing key gets an empty list that stays in the dictionary, so even Peek adds an entry,
      // which later saves write with count 0.
      if (!stacks.TryGetValue(key, out List<StorageStackInfo> list)) {
        list = new List<StorageStackInfo>();
        stacks[key] = list;
      }
      return list;
    }

    /// <summary>
    /// stack.bytes（キー, 個数, 個数分のlevel・maxLevel の繰り返し）を読み込む
    /// </summary>
    public static void Init() {
      stacks.Clear();
      if (!File.Exists(FilePath())) {
        return;
      }
      using (BinaryReader br = new BinaryReader(new FileStream(FilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
        // Reads records until the end of the file; a file cut off inside a record makes ReadInt32
        // throw EndOfStreamException.
        while (br.BaseStream.Position < br.BaseStream.Length) {
          int key = br.ReadInt32();
          int n = br.ReadInt32();
          // Going through GetStack merges repeated keys into one list instead of replacing it.
          List<StorageStackInfo> list = GetStack(key / 256, key % 256);
          for (int i = 0; i < n; i++) {
            list.Add(new StorageStackInfo { level = br.ReadInt32(), maxLevel = br.ReadInt32() });
          }
        }
      }
    }

    static void Save(int type, int number, List<StorageStackInfo> list) {
      StorageInfoManager.Get(type, number).stackIndex = list.Count;
      // The whole dictionary is rewritten each time, not just the changed list.
      using (BinaryWriter bw = new BinaryWriter(new FileStream(FilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
        foreach (KeyValuePair<int, List<StorageStackInfo>> kv in stacks) {
          bw.Write(kv.Key);
          bw.Write(kv.Value.Count);
          foreach (StorageStackInfo s in kv.Value) {
            bw.Write(s.level);
            bw.Write(s.maxLevel);
          }
        }
      }
      StorageInfoManager.SaveToLocalSync(type);
    }

    /// <summary>
    /// レベルを積んで保存する
    /// </summary>
    public static void Push(int type, int number, int level, int maxLevel) {
      List<StorageStackInfo> list = GetStack(type, number);
      list.Add(new StorageStackInfo { level = level, maxLevel = maxLevel });
      Save(type, number, list);
    }

    /// <summary>
    /// 一番上のレベルを取り出して保存する（空ならnull）
    /// </summary>
    public static StorageStackInfo Pop(int type, int number) {
      List<StorageStackInfo> list = GetStack(type, number);
      StorageStackInfo s = null;
      // An empty stack returns null but is still saved, which sets stackIndex to 0.
      if (list.Count > 0) {
        s = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
      }
      Save(type, number, list);
      return s;
    }

    /// <summary>
    /// 一番上のレベルを返す（空ならnull）
    /// </summary>
    public static async UniTask<StorageStackInfo> Peek(int type, int number) {
      List<StorageStackInfo> list = GetStack(type, number);
      return list.Count > 0 ? list[list.Count - 1] : null;
    }
  }
}
