/*
 * Keeps the shop hidden: Init and the EXIT key both hide the shop parts and the shop's blocking
 * plate and store the returned state. Init completes synchronously.
 */
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// ショップ
  /// </summary>
  public static class ShopManager {
    public static int state;

    /// <summary>
    /// 初期化(非表示)
    /// </summary>
    public static UniTask Init(Main main) {
      Close();
      return UniTask.CompletedTask;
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
      state = UiManager.SetActives(false, UiManager.main.shopParts, UiManager.main.shopBlockPlate);
    }
  }
}
