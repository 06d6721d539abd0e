/*
 * Shows the save indicator and hides it once the accumulated frame time reaches two seconds; Disp
 * restarts the timer.
 */
namespace JinjaW {
  /// <summary>
  /// セーブ表示(2秒で消える)
  /// </summary>
  public static class SavePlate {
    public const float DISP_TIME = 2;
    public static int state;
    static float time;

    /// <summary>
    /// 初期化(非表示)
    /// </summary>
    public static void Init(Main main) {
      state = UiManager.SetActives(false, main.savePlate);
    }

    /// <summary>
    /// 表示する
    /// </summary>
    public static void Disp() {
      time = 0;
      state = UiManager.SetActives(true, UiManager.main.savePlate);
    }

    /// <summary>
    /// 更新(2秒経ったら消す)
    /// </summary>
    public static void Update(float dTime) {
      time += dTime;
      if (time >= DISP_TIME) {
        // Init is reused to hide the plate and store the returned state.
        Init(UiManager.main);
      }
    }
  }
}
