/*
 * Daily bonus window. The red-dot button opens it and shows one hour of current income, and the
 * receive button grants that amount at most once per UTC calendar day, then saves and closes.
 * Escape also closes it.
 */
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// デイリーボーナスウィンドウ
  /// </summary>
  public static class DailyWindow {
    /// <summary>
    /// Length of the bonus in seconds: one hour of absence income.
    /// </summary>
    const int BONUS_SEC = 3600;
    public static int state;

    /// <summary>
    /// 初期化(非表示、ボーナスの赤丸と受け取りボタンの登録)
    /// </summary>
    public static void Init(Main main) {
      main.dailyBonusBtnR.GetComponent<Button>().onClick.AddListener(Disp);
      main.dailyBtn.GetComponent<Button>().onClick.AddListener(OnClickReceiveBtn);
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
    /// 今の収入の1時間分のボーナスを表示する
    /// </summary>
    static void Disp() {
      Main main = UiManager.main;
      // The amounts are computed at the moment the window opens.
      main.dailyText1.text = "" + MaterialManager.GetAbsenceCoin(BONUS_SEC);
      main.dailyText2.text = "" + MaterialManager.GetAbsencePrayer(BONUS_SEC);
      state = UiManager.SetActives(true, main.dailyPlate);
    }

    static void OnClickReceiveBtn() {
      // Only the date parts are compared, so a claim at 23:59 UTC still allows another at 00:00
      // UTC the next day.
      if (BaseInfoManager.lastDailyTime.Date == System.DateTime.UtcNow.Date) { // 今日の分は受け取り済み
        Close();
        return;
      }
      // Amounts are recomputed at click time, so they follow current income rather than the
      // figures Disp showed.
      BaseInfoManager.SetCoin(BaseInfoManager.coin + MaterialManager.GetAbsenceCoin(BONUS_SEC));
      BaseInfoManager.SetPrayer(BaseInfoManager.prayer + MaterialManager.GetAbsencePrayer(BONUS_SEC));
      BaseInfoManager.lastDailyTime = System.DateTime.UtcNow;
      BaseInfoManager.CheckAndSaveSync();
      Close();
    }

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.dailyPlate);
    }
  }
}
