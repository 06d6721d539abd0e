/*
 * Shows text on the staff plate over its blocking plate. Init and the EXIT key hide both, and
 * every change stores the state from UiManager.SetActives.
 */
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// 職員ウィンドウ
  /// </summary>
  public static class StaffWindow {
    public static int state;

    /// <summary>
    /// 初期化(非表示)
    /// </summary>
    public static void Init(Main main) {
      Close();
    }

    /// <summary>
    /// 更新(EXITで閉じる)
    /// </summary>
    public static void Update(float dTime) {
      if (InputManager.Check(InputManager.EXIT)) {
        Close();
      }
    }

    /// <summary>
    /// 対象の説明を表示する
    /// </summary>
    public static void Disp(string text) {
      Main main = UiManager.main;
      // The text goes on the staff plate's own Text component, and that plate is the one being
      // activated.
      main.staffPlate.GetComponent<Text>().text = text;
      state = UiManager.SetActives(true, main.staffPlate, main.staffBlockPlate);
    }

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.staffPlate, UiManager.main.staffBlockPlate);
    }
  }
}
