/*
 * Advances a stored tutorial step each frame from the current UI state, shows or hides the arrows,
 * and saves flags only when the step changes.
 */
namespace JinjaW {
  /// <summary>
  /// チュートリアルの進行
  /// </summary>
  public static class TutorialManager {
    public const int STEP_PUT = 14;
    public const int STEP_DONE = 16;
    public static int tutorialStep;

    /// <summary>
    /// 初期化
    /// </summary>
    public static void Init(Main main) {
      tutorialStep = FlagManager.GetTutorialStep();
    }

    /// <summary>
    /// 更新(進んだら保存)
    /// </summary>
    public static void Update(float dTime) {
      Main main = UiManager.main;
      // A step of 0 counts as 1, so the first Update after a fresh start saves step 1.
      int step = tutorialStep == 0 ? 1 : tutorialStep;
      // Picking an item from storage sets selectedStorageInfo while edit mode is on, which moves
      // any earlier step straight to STEP_PUT.
      if (step < STEP_PUT && main.currentMode == Main.EDIT_MODE && main.selectedStorageInfo != null) {
        step = STEP_PUT;
      }
      if ((step == STEP_PUT || step == STEP_PUT + 1) && main.isTutorialPutDone) {
        step = STEP_DONE;
        UiManager.SetActives(false, main.tutorialArrow2, main.tutorialArrow3, main.tutorialArrow4);
      }
      // SetActive is called only when the arrow's state differs.
      if (main.tutorialArrow1.activeSelf != step < STEP_PUT) {
        main.tutorialArrow1.SetActive(step < STEP_PUT);
      }
      if (step != tutorialStep) {
        tutorialStep = step;
        FlagManager.SetTutorialStep(step);
        FlagManager.CheckAndSaveSync();
      }
    }
  }
}
