/*
 * Registers a quit handler that saves base info, flags and times synchronously when the
 * application quits.
 */
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// アプリ終了時に保存する
  /// </summary>
  public static class Terminate {
    /// <summary>
    /// 終了の通知を登録する（二重登録しない）
    /// </summary>
    public static void Init(Main main) {
      // Removing before adding leaves exactly one handler, however often Init runs.
      Application.quitting -= OnQuit;
      Application.quitting += OnQuit;
    }

    static void OnQuit() {
      BaseInfoManager.CheckAndSaveSync();
      FlagManager.CheckAndSaveSync();
      TimeManager.CheckAndSaveSync();
      Debug.Log("Terminate saved");
    }
  }
}
