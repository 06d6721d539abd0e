/*
 * Keeps two UTC reset times in memory and saves them as two tick counts in one file. savedHooh and
 * savedTicket mirror what is on disk, and CheckAndSaveSync compares them with the live values, so
 * the file is written only after a setter changed something. The setters never save by themselves.
 */
using System;
using System.IO;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 日毎にリセットする時刻（鳳凰・イベントチケット）を管理する。time.bytesに保存する
  /// </summary>
  public static class TimeManager {
    static DateTime lastHooh = DateTime.UtcNow;
    static DateTime lastEventTicket = DateTime.UtcNow;
    /// <summary>
    /// -1 means nothing has been read or written yet; Ticks is never negative, so the first
    /// CheckAndSaveSync after that always writes.
    /// </summary>
    static long savedHooh = -1;
    static long savedTicket = -1;

    static string FilePath() {
      return Path.Combine(Application.persistentDataPath, "time.bytes");
    }

    /// <summary>
    /// time.bytesを読み込む（無ければ現在時刻）
    /// </summary>
    public static async UniTask LoadFromLocal() {
      lastHooh = lastEventTicket = DateTime.UtcNow;
      savedHooh = savedTicket = -1;
      if (!File.Exists(FilePath())) {
        return;
      }
      using (BinaryReader br = new BinaryReader(new FileStream(FilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
        // The file holds two 8-byte tick counts, hooh first, then the event ticket.
        savedHooh = br.ReadInt64();
        savedTicket = br.ReadInt64();
      }
      // The stored ticks are read back as UTC, matching the UtcNow defaults.
      lastHooh = new DateTime(savedHooh, DateTimeKind.Utc);
      lastEventTicket = new DateTime(savedTicket, DateTimeKind.Utc);
    }

    /// <summary>
    /// 前回の保存から変更があれば保存する
    /// </summary>
    public static void CheckAndSaveSync() {
      if (savedHooh == lastHooh.Ticks && savedTicket == lastEventTicket.Ticks) {
        return;
      }
      using (BinaryWriter bw = new BinaryWriter(new FileStream(FilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
        bw.Write(lastHooh.Ticks);
        bw.Write(lastEventTicket.Ticks);
      }
      // Updating the mirrors after the write makes the next call do nothing until a setter changes
      // a value.
      savedHooh = lastHooh.Ticks;
      savedTicket = lastEventTicket.Ticks;
    }

    /// <summary>最後に鳳凰の回数をリセットした時刻（UTC）</summary>
    public static DateTime GetLastHooh() {
      return lastHooh;
    }
    /// <summary>鳳凰の回数をリセットした時刻を設定する</summary>
    public static void SetLastHooh(DateTime t) {
      lastHooh = t;
    }
    /// <summary>最後にイベントチケットを補充した時刻（UTC）</summary>
    public static DateTime GetLastEventTicket() {
      return lastEventTicket;
    }
    /// <summary>イベントチケットを補充した時刻を設定する</summary>
    public static void SetLastEventTicket(DateTime t) {
      lastEventTicket = t;
    }
  }
}
