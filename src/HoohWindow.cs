/*
 * Phoenix window that Init and Escape hide. GetHoohWait reports how long it is until another call
 * is allowed under the daily count kept in FlagManager.
 */
using System;

namespace JinjaW {
  /// <summary>
  /// 鳳凰ウィンドウ
  /// </summary>
  public static class HoohWindow {
    public const int HOOH_MAX = 3;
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
    /// 鳳凰を呼べるまでの秒数(今日の回数が上限未満なら0、以上なら次のUTCの日まで)
    /// </summary>
    public static double GetHoohWait() {
      // Below the limit of 3 per day there is no wait.
      if (FlagManager.GetHoohCount() < HOOH_MAX) {
        return 0;
      }
      // Seconds until the next UTC midnight; at 18:00 UTC this gives 21600.
      return (DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds;
    }

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.hoohPlate);
    }
  }
}
