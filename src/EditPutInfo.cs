/*
 * Plain record of one edit-mode put or remove. MapManager.SetEditPutInfo reads putType to decide
 * whether to take the object from storage or return it with its level and maxLevel.
 */
namespace JinjaW {
  /// <summary>
  /// 編集モードで配置・削除した内容
  /// </summary>
  public class EditPutInfo {
    public const int PUT_TYPE_PUT = 0;
    public const int PUT_TYPE_REMOVE = 1;
    public int putType, type, number, pbi, level, maxLevel, workerIndex;
    public EditPutInfo(int putType, int type, int number, int pbi, int level, int maxLevel, int workerIndex) {
      this.putType = putType;
      this.type = type;
      this.number = number;
      this.pbi = pbi;
      this.level = level;
      this.maxLevel = maxLevel;
      this.workerIndex = workerIndex;
    }
  }
}
