/*
 * Hides the misc settings plate and its blocking plate at Init and whenever EXIT is pressed.
 * Nothing here shows them.
 */
namespace JinjaW {
  /// <summary>
  /// その他設定ウィンドウ
  /// </summary>
  public static class ConfigEtcWindow {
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

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.configEtcPlate, UiManager.main.configEtcBlockPlate);
    }
  }
}
