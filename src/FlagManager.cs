/*
 * Keeps a fixed array of 16 integer flags for settings and progress, stored in flag.bytes as
 * 32-bit integers in order. LoadFromLocal resets to defaults, overlays whatever the file holds and
 * records a snapshot. Setters change memory only, so callers must call CheckAndSaveSync, which
 * writes the whole array only when it differs from the snapshot. The getters and setters map fixed
 * slot numbers to named values.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// フラグ（設定・進行状況の整数値）を管理する。flag.bytesに保存する
  /// </summary>
  public static class FlagManager {
    /// <summary>
    /// Values for on/off flags such as the review flag.
    /// </summary>
    public const int OFF = 0;
    public const int ON = 1;
    /// <summary>
    /// Slot indexes into flags; each slot holds one int.
    /// </summary>
    const int LANG = 0;
    const int BATTLE_SPEED = 1;
    const int BGM_VOL = 2;
    const int SE_VOL = 3;
    const int TUTORIAL_STEP = 4;
    const int STONE = 5;
    const int GENE_EVENT = 6;
    const int EVENT_LEVEL = 7; // 7..9: イベント1..3
    const int TICKET_F = 10;
    const int TICKET_M = 11;
    const int MOVIE_COUNT = 12;
    const int HOOH_COUNT = 13;
    const int REVIEW = 14;
    /// <summary>
    /// Array length; slot 15 has no named constant but is still saved and loaded.
    /// </summary>
    const int FLAG_NUM = 16;
    /// <summary>
    /// Starts at the defaults so the getters work before any load.
    /// </summary>
    static int[] flags = NewFlags();
    /// <summary>
    /// Copy of flags as last read or written; null means nothing has been read or written yet,
    /// which forces the next save.
    /// </summary>
    static int[] saved;

    static int[] NewFlags() {
      int[] f = new int[FLAG_NUM];
      // Each event level and the free ticket count default to 1; every other slot defaults to 0.
      f[EVENT_LEVEL] = f[EVENT_LEVEL + 1] = f[EVENT_LEVEL + 2] = 1;
      f[TICKET_F] = 1;
      return f;
    }

    static string FilePath() {
      return Path.Combine(Application.persistentDataPath, "flag.bytes");
    }

    /// <summary>
    /// flag.bytesを読み込む（無ければ初期値）
    /// </summary>
    public static async UniTask LoadFromLocal() {
      flags = NewFlags();
      saved = null;
      // With no file the defaults stay and saved stays null, so the first CheckAndSaveSync creates
      // the file.
      if (!File.Exists(FilePath())) {
        return;
      }
      using (BinaryReader br = new BinaryReader(new FileStream(FilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
        // A shorter file fills only its leading slots: 40 bytes set slots 0..9 and leave 10..15 at
        // their defaults. Ints beyond 16 and a trailing partial int are ignored.
        long n = Math.Min(br.BaseStream.Length / 4, FLAG_NUM);
        for (int i = 0; i < n; i++) {
          flags[i] = br.ReadInt32();
        }
      }
      saved = (int[])flags.Clone();
    }

    /// <summary>
    /// 前回の保存から変更があれば保存する
    /// </summary>
    public static void CheckAndSaveSync() {
      // Skips writing when nothing has changed since the last load or save.
      if (saved != null && flags.AsSpan().SequenceEqual(saved)) {
        return;
      }
      // FileMode.Create truncates the file, so afterwards it holds exactly 16 ints.
      using (BinaryWriter bw = new BinaryWriter(new FileStream(FilePath(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
        foreach (int f in flags) {
          bw.Write(f);
        }
      }
      // Cloned so later setter changes do not alter the snapshot.
      saved = (int[])flags.Clone();
      Debug.Log("FlagManager saved");
    }

    /// <summary>言語</summary>
    public static int GetLang() {
      return flags[LANG];
    }
    /// <summary>戦闘速度のインデックス</summary>
    public static int GetBattleSpeedIndex() {
      return flags[BATTLE_SPEED];
    }
    /// <summary>BGM音量（0:最大 .. 9:無音）</summary>
    public static int GetBgmVol() {
      return flags[BGM_VOL];
    }
    /// <summary>SE音量（0:最大 .. 9:無音）</summary>
    public static int GetSeVol() {
      return flags[SE_VOL];
    }
    /// <summary>チュートリアルの段階</summary>
    public static int GetTutorialStep() {
      return flags[TUTORIAL_STEP];
    }
    /// <summary>チュートリアルの段階を設定する</summary>
    public static void SetTutorialStep(int step) {
      flags[TUTORIAL_STEP] = step;
    }
    /// <summary>石の数</summary>
    public static int GetStone() {
      return flags[STONE];
    }
    /// <summary>石の数を設定し、stonePanelに表示する</summary>
    public static void SetStone(int stone) {
      flags[STONE] = stone;
      // The guard lets the stone count be set before the UI exists.
      if (UiManager.main != null) {
        UiManager.main.stonePanel.GetComponent<Text>().text = "" + stone;
      }
    }
    /// <summary>遺伝子を得たイベント番号</summary>
    public static int GetGeneEventNumber() {
      return flags[GENE_EVENT];
    }
    /// <summary>遺伝子を得たイベント番号を設定する</summary>
    public static void SetGeneEventNumber(int eventNumber) {
      flags[GENE_EVENT] = eventNumber;
    }
    /// <summary>戦闘速度のインデックスを設定する</summary>
    public static void SetBattleSpeedIndex(int index) {
      flags[BATTLE_SPEED] = index;
    }
    /// <summary>イベント（1..3）のレベル</summary>
    public static int GetEventLevel(int eventNumber) {
      // Events 1..3 map to slots 7..9; for example, event 2 reads slot 8.
      return flags[EVENT_LEVEL + eventNumber - 1];
    }
    /// <summary>イベント（1..3）のレベルを設定する</summary>
    public static void SetEventLevel(int eventNumber, int level) {
      flags[EVENT_LEVEL + eventNumber - 1] = level;
    }
    /// <summary>無料イベントチケットの数</summary>
    public static int GetEventTicketF() {
      return flags[TICKET_F];
    }
    /// <summary>無料イベントチケットの数を設定する</summary>
    public static void SetEventTicketF(int n) {
      flags[TICKET_F] = n;
    }
    /// <summary>動画イベントチケットの数</summary>
    public static int GetEventTicketM() {
      return flags[TICKET_M];
    }
    /// <summary>イベント動画の視聴回数を設定する</summary>
    public static void SetEventMovieCount(int n) {
      flags[MOVIE_COUNT] = n;
    }
    /// <summary>今日の鳳凰の回数</summary>
    public static int GetHoohCount() {
      return flags[HOOH_COUNT];
    }
    /// <summary>今日の鳳凰の回数を設定する</summary>
    public static void SetHoohCount(int n) {
      flags[HOOH_COUNT] = n;
    }
    /// <summary>レビュー依頼済み（ON/OFF）</summary>
    public static int GetReviewDone() {
      return flags[REVIEW];
    }
    /// <summary>レビュー依頼済みを設定する</summary>
    public static void SetReviewDone(int n) {
      flags[REVIEW] = n;
    }
  }
}
