/*
 * Holds the coin and prayer collected while the player was away, shows them in the absence plate,
 * and adds them to the player's totals when the receive button is pressed. Amounts from several
 * Disp calls add up until they are received or the window closes. Close runs on EXIT and after
 * receiving, and it zeroes the pending amounts, so closing with EXIT drops them. Close reads
 * UiManager.main, so that must be set before Init runs.
 */
using KanKikuchi.AudioManager;
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// 留守の間に集まったコインと祈りのウィンドウ
  /// </summary>
  public static class AbsenceWindow {
    /// <summary>
    /// Holds whatever UiManager.SetActives returned the last time this window was shown or hidden.
    /// </summary>
    public static int state;
    static int coin;
    static int prayer;

    /// <summary>
    /// 初期化(非表示、受け取りボタンの登録)
    /// </summary>
    public static void Init(Main main) {
      main.absenceBtn1.GetComponent<Button>().onClick.AddListener(OnClickReceiveBtn);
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
    /// 留守の間のコインと祈りを表示する（まだ受け取っていない分に足す）
    /// </summary>
    public static void Disp(int coin, int prayer) {
      Main main = UiManager.main;
      // The amounts add up: Disp(10, 2) and then Disp(5, 0) shows 15 and 2.
      AbsenceWindow.coin += coin;
      AbsenceWindow.prayer += prayer;
      main.absenceText1.text = "" + AbsenceWindow.coin;
      main.absenceText2.text = "" + AbsenceWindow.prayer;
      state = UiManager.SetActives(true, main.absencePlate);
    }

    static void OnClickReceiveBtn() {
      // These setters also refresh the coin and prayer panels, but nothing is saved here.
      BaseInfoManager.SetCoin(BaseInfoManager.coin + coin);
      BaseInfoManager.SetPrayer(BaseInfoManager.prayer + prayer);
      SEManager.Instance.Play(Main.seKeys[Main.SE_INDEX_COIN_1]);
      Close();
    }

    static void Close() {
      coin = prayer = 0;
      state = UiManager.SetActives(false, UiManager.main.absencePlate);
    }
  }
}
