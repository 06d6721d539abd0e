/*
 * Reward window. Disp shows two help lines. The receive button adds one building of the kind from
 * GeneManager to storage, raises its total, saves storage, resets geneLevel to 0 and saves base
 * info, then closes.
 */
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// 遺伝子(バトルの授かり物)ウィンドウ
  /// </summary>
  public static class GeneWindow {
    public static int state;

    /// <summary>
    /// 初期化(非表示、受け取りボタンの登録)
    /// </summary>
    public static void Init(Main main) {
      main.geneBtn1.GetComponent<Button>().onClick.AddListener(OnClickReceiveBtn);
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
    /// 説明を表示する(表示中なら何もしない)
    /// </summary>
    public static void Disp(string help1, string help2) {
      Main main = UiManager.main;
      // Returning while the window is open keeps a repeat call from overwriting the text already
      // shown.
      if (state == UiManager.STATE_OPEN) {
        return;
      }
      main.geneHelp1Text.text = help1;
      main.geneHelp2Text.text = help2;
      state = UiManager.SetActives(true, main.genePlate, main.geneBlockPlate);
    }

    static void OnClickReceiveBtn() {
      // The kind is recomputed here from the current geneLevel and the stored event number; this
      // must happen before geneLevel is reset below.
      int kind = GeneManager.GetDropKind(BaseInfoManager.geneLevel, FlagManager.GetGeneEventNumber());
      StorageManager.AddObject(StorageInfoManager.TYPE_BUILDING, kind, 1);
      // The total is raised separately from the storage count and then saved with the building
      // storage.
      StorageInfoManager.Get(StorageInfoManager.TYPE_BUILDING, kind).total += 1;
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_BUILDING);
      BaseInfoManager.geneLevel = 0;
      BaseInfoManager.CheckAndSaveSync();
      Close();
    }

    static void Close() {
      // Hides the plate and its blocking plate together.
      state = UiManager.SetActives(false, UiManager.main.genePlate, UiManager.main.geneBlockPlate);
    }
  }
}
