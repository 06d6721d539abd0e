/*
 * The speed button opens this window, and each of the four choice buttons saves its index through
 * FlagManager and sets main.battleSpeed from battleSpeeds. The choice affects gameSpeed at once
 * only in battle mode. Init displays main.battleSpeed, so that must be set first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// バトル速度設定ウィンドウ
  /// </summary>
  public static class ConfigSpeedWindow {
    public static int state;

    /// <summary>
    /// 初期化(非表示、速度ボタンに保存した速度を表示、選択ボタンの登録)
    /// </summary>
    public static void Init(Main main) {
      main.speedBtnText.GetComponent<Button>().onClick.AddListener(() => state = UiManager.SetActives(true, main.configSpeedPlate, main.configSpeedBlockPlate));
      GameObject[] btns = { main.configSpeedSubBtn1, main.configSpeedSubBtn2, main.configSpeedSubBtn3, main.configSpeedSubBtn4 };
      for (int i = 0; i < btns.Length; i++) {
        // A per-iteration copy for the closure; capturing i would make every button pass 4.
        int index = i;
        btns[i].GetComponent<Button>().onClick.AddListener(() => OnClickSpeedBtn(index));
      }
      main.speedBtnText.text = "x" + main.battleSpeed;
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
    /// 戦闘速度を選び、保存して表示する
    /// </summary>
    static void OnClickSpeedBtn(int index) {
      Main main = UiManager.main;
      FlagManager.SetBattleSpeedIndex(index);
      FlagManager.CheckAndSaveSync();
      // For example, index 2 gives 4, shown as "x4".
      main.battleSpeed = BattleManager.battleSpeeds[index];
      if (main.currentMode == Main.BATTLE_MODE) {
        main.gameSpeed = main.battleSpeed;
      }
      main.speedBtnText.text = "x" + main.battleSpeed;
      Close();
    }

    static void Close() {
      state = UiManager.SetActives(false, UiManager.main.configSpeedPlate, UiManager.main.configSpeedBlockPlate);
    }
  }
}
