/*
 * Keeps the player's base values in static fields and saves them to base.bytes as packed bytes
 * followed by a 4-byte checksum. LoadFromLocal must run first, because saving needs a nonzero
 * checksum, and it sets one only for defaults or for a file that passes the check. CheckAndSave
 * and CheckAndSaveSync write only when the packed bytes differ from the last ones read or written.
 * The setters also update their panel text through UiManager.main.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// プレイヤーの基本情報を管理する。base.bytesにチェックサム付きで保存する
  /// </summary>
  public static class BaseInfoManager {
    public static short mapNumber;
    public static int jinjaLv;
    public static int coin;
    public static int prayer;
    public static int orb;
    public static int diamond;
    public static int geneLevel;
    public static DateTime lastDailyTime;
    public static DateTime lastTime;
    /// <summary>
    /// Zero means not loaded or failed check, and CalcChecksum never returns 0, so the value is
    /// free to act as that marker.
    /// </summary>
    public static int checksum;
    /// <summary>
    /// Holds the last packed bytes read or written, without the checksum. It is null after defaults
    /// are made, so the first save always writes.
    /// </summary>
    static byte[] saved;
    static int worker;
    static int workerMax;

    static string FilePath() {
      return Path.Combine(Application.persistentDataPath, "base.bytes");
    }

    /// <summary>
    /// The layout is an Int16, six Int32 and two Int64 tick values, so 42 bytes, and the file is 46
    /// bytes with the checksum.
    /// </summary>
    static byte[] Pack() {
      MemoryStream ms = new MemoryStream();
      using (BinaryWriter bw = new BinaryWriter(ms)) {
        bw.Write(mapNumber);
        foreach (int v in new int[] { jinjaLv, coin, prayer, orb, diamond, geneLevel }) {
          bw.Write(v);
        }
        bw.Write(lastDailyTime.Ticks);
        bw.Write(lastTime.Ticks);
      }
      return ms.ToArray();
    }

    static int CalcChecksum(byte[] data) {
      int h = 17;
      foreach (byte b in data) {
        // Wraps on overflow, since the arithmetic is unchecked. For the single byte 5 it gives
        // 17*31+5 = 532.
        h = h * 31 + b;
      }
      return h == 0 ? 1 : h;
    }

    /// <summary>
    /// base.bytesを読み込む。チェックサムが合わなければchecksumは0のまま
    /// </summary>
    public static async UniTask LoadFromLocal() {
      // These are reset first, so if the read throws, for example on a short file, saving stays
      // disabled.
      checksum = 0;
      saved = null;
      // With no file, the defaults get a valid checksum so they can be saved. Because saved is
      // null, the first check writes them.
      if (!File.Exists(FilePath())) {
        mapNumber = 0;
        jinjaLv = 1;
        coin = 100;
        prayer = orb = diamond = geneLevel = 0;
        lastDailyTime = DateTime.MinValue;
        lastTime = DateTime.UtcNow;
        checksum = CalcChecksum(Pack());
        return;
      }
      int sum;
      using (BinaryReader br = new BinaryReader(new FileStream(FilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
        mapNumber = br.ReadInt16();
        jinjaLv = br.ReadInt32();
        coin = br.ReadInt32();
        prayer = br.ReadInt32();
        orb = br.ReadInt32();
        diamond = br.ReadInt32();
        geneLevel = br.ReadInt32();
        // Ticks are read back as UTC whatever their kind was when written, since Pack stores only
        // the ticks.
        lastDailyTime = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
        lastTime = new DateTime(br.ReadInt64(), DateTimeKind.Utc);
        sum = br.ReadInt32();
      }
      saved = Pack();
      if (sum == CalcChecksum(saved)) {
        checksum = sum;
      } else {
        // While checksum stays 0, GetChanged returns null, so no save happens this session.
        Debug.Log("base.bytes checksum error");
      }
    }

    /// <summary>
    /// 値が変わっていれば書き込むデータを返す（変わっていない・チェック異常ならnull）
    /// </summary>
    static byte[] GetChanged() {
      byte[] data = Pack();
      if (checksum == 0 || (saved != null && data.AsSpan().SequenceEqual(saved))) {
        return null;
      }
      // saved and checksum move on before the caller writes, so a write that fails is not tried
      // again until a value changes.
      saved = data;
      checksum = CalcChecksum(data);
      byte[] file = new byte[data.Length + 4];
      data.CopyTo(file, 0);
      BitConverter.GetBytes(checksum).CopyTo(file, data.Length);
      return file;
    }

    /// <summary>
    /// 値が変わっていれば非同期で保存する
    /// </summary>
    public static async UniTask CheckAndSave() {
      byte[] file = GetChanged();
      if (file != null) {
        // FileMode.Create replaces any old content with exactly these 46 bytes.
        using (FileStream fs = new FileStream(FilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
          await fs.WriteAsync(file, 0, file.Length);
        }
      }
    }

    /// <summary>
    /// 値が変わっていれば保存する
    /// </summary>
    public static void CheckAndSaveSync() {
      byte[] file = GetChanged();
      if (file != null) {
        using (FileStream fs = new FileStream(FilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
          fs.Write(file, 0, file.Length);
        }
      }
    }

    static void Show(GameObject panel, string s) {
      panel.GetComponent<Text>().text = s;
    }

    /// <summary>神社レベルを設定し表示する</summary>
    public static void SetLevel(int level) {
      jinjaLv = level;
      Show(UiManager.main.levelPanel, "" + level);
    }
    /// <summary>コインを設定し表示する</summary>
    public static void SetCoin(int value) {
      coin = value;
      Show(UiManager.main.coinPanel, "" + value);
    }
    /// <summary>祈りを設定し表示する</summary>
    public static void SetPrayer(int value) {
      prayer = value;
      Show(UiManager.main.prayerPanel, "" + value);
    }
    /// <summary>オーブを設定し表示する</summary>
    public static void SetOrb(int value) {
      orb = value;
      Show(UiManager.main.orbPanel, "" + value);
    }
    /// <summary>ダイヤを設定し表示する</summary>
    public static void SetDiamond(int value) {
      diamond = value;
      Show(UiManager.main.diamondPanel, "" + value);
    }
    /// <summary>空いている大工さんの数を表示する</summary>
    public static void SetWorker(int n) {
      worker = n;
      // Shows free and maximum workers together, for example "2/5", so each setter reuses the
      // other's stored value.
      Show(UiManager.main.hammerPanel, worker + "/" + workerMax);
    }
    /// <summary>大工さんの最大数を表示する</summary>
    public static void SetWorkerMax(int n) {
      workerMax = n;
      Show(UiManager.main.hammerPanel, worker + "/" + workerMax);
    }
    /// <summary>最終時刻を設定する</summary>
    public static void SetLastTime(DateTime t) {
      // Only the field changes, and no panel is updated.
      lastTime = t;
    }
  }
}
