/*
 * Shows a text in the building plate together with its blocking plate, and hides both at Init and
 * on EXIT.
 */
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// 建物ウィンドウ
  /// </summary>
  public static class BuildingWindow {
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
      main.buildingPlate.GetComponent<Text>().text = text;
      // Both plates are always shown or hidden together.
      state = UiManager.SetActives(true, main.buildingPlate, main.buildingBlockPlate);
    }

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.buildingPlate, UiManager.main.buildingBlockPlate);
    }
  }
}
