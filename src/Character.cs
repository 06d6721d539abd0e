/*
 * Holds one map character's kind, sprite choice and position. SetGamePos keeps gamePos and the
 * GameObject's world position in step.
 */
using UnityEngine;

namespace JinjaW {
  public class Character {
    public const int STAFF_TYPE = 0;
    public const int BEAST_TYPE = 1;
    public const int OTHER_TYPE = 2;
    public const int STAFF_OTHER_YASHA = 3;
    public const int BEAST_OTHER_YASHA = 4;
    public const int ACTION_RECT = 1;
    public int charaType;
    public int detailNo;
    public int actionType;
    public Vector3 gamePos;
    public GameObject go;
    public int number;
    public int direction;
    /// <summary>
    /// When set, CharacterManager's walking skips this character, and BattleManager uses it to hold
    /// staff still.
    /// </summary>
    public bool isStop;
    /// <summary>散歩ルート（RouteManager.TYPE_ENTER_TO_MAIN）をゴールまで歩く途中か</summary>
    public bool isWalkRoute;

    /// <summary>
    /// ゲーム座標を設定し、表示位置を合わせる
    /// </summary>
    public void SetGamePos(float x, float y, float z) {
      gamePos = new Vector3(x, y, z);
      go.transform.position = Main.GameToWorld(x, y, z, Main.OBJ_CHARA);
    }
  }
}
