/*
 * Shows a one-button message over a blocking plate and runs the caller's callback when that button
 * is pressed. Disp stores the callback. The button listener copies it before OnClickOkBtn clears
 * it and then invokes the copy, so a callback that opens a new message keeps that message's own
 * callback. Closing with EXIT drops the callback without running it.
 */
using System;
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// メッセージウィンドウ
  /// </summary>
  public static class MessageWindow {
    public static int state;
    static Action onClick;

    /// <summary>
    /// 初期化(非表示、ボタンの登録)
    /// </summary>
    public static void Init(Main main) {
      main.messageBtn1.GetComponent<Button>().onClick.AddListener(() => {
        Action a = onClick;
        OnClickOkBtn();
        a?.Invoke();
      });
      OnClickOkBtn();
    }

    /// <summary>
    /// 更新(EXITで閉じる)
    /// </summary>
    public static void Update(float dTime) {
      if (InputManager.Check(InputManager.EXIT)) {
        OnClickOkBtn();
      }
    }

    /// <summary>
    /// メッセージを表示する
    /// </summary>
    public static void Disp(string text, string btnText, Action onClick) {
      Main main = UiManager.main;
      main.messageText.text = text;
      main.messageBtn1Text.text = btnText;
      MessageWindow.onClick = onClick;
      state = UiManager.SetActives(true, main.messagePlate, main.blockPlate);
    }

    /// <summary>
    /// 閉じる
    /// </summary>
    public static void OnClickOkBtn() {
      onClick = null;
      state = UiManager.SetActives(false, UiManager.main.messagePlate, UiManager.main.blockPlate);
    }
  }
}
