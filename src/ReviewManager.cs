/*
 * Shows the review message once shrine level reaches 10. The done flag is set and saved before the
 * message is shown, so later calls return early.
 */
namespace JinjaW {
  /// <summary>
  /// 神社レベル10になったら一度だけレビューを依頼する
  /// </summary>
  public static class ReviewManager {
    public const int REVIEW_LEVEL = 10;

    /// <summary>
    /// 未依頼で神社レベルがREVIEW_LEVEL以上ならレビュー依頼を表示する
    /// </summary>
    public static void AskReview() {
      if (FlagManager.GetReviewDone() == FlagManager.ON || BaseInfoManager.jinjaLv < REVIEW_LEVEL) {
        return;
      }
      FlagManager.SetReviewDone(FlagManager.ON);
      FlagManager.CheckAndSaveSync();
      MessageWindow.Disp(TextManager.Get(310), TextManager.Get(5), MessageWindow.OnClickOkBtn);
    }
  }
}
