/*
 * Turns every logged exception into a visible error panel and sets isError; other log types are
 * ignored.
 */
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// 例外のログを受けてエラー表示し、ゲームを止める
  /// </summary>
  public static class ExceptionHandler {
    public static bool isError;
    static Main main;

    /// <summary>
    /// ログの受信を登録する（二重登録しない）
    /// </summary>
    public static void Init(Main m) {
      main = m;
      // Removing first keeps a second Init from subscribing OnLog twice.
      Application.logMessageReceived -= OnLog;
      Application.logMessageReceived += OnLog;
    }

    static void OnLog(string condition, string stackTrace, LogType type) {
      if (type != LogType.Exception) {
        return;
      }
      isError = true;
      main.errorPlate.SetActive(true);
      // Strips the type prefix, so "NullReferenceException: x" is shown as "x"; a message without
      // ": " is shown whole.
      int i = condition.IndexOf(": ");
      main.errorText.text = i >= 0 ? condition.Substring(i + 2) : condition;
    }
  }
}
