/*
 * Holds the one entrance sprite object. Init creates it hidden, Set places and shows it and sets
 * objTypes[0], Remove hides it and clears that slot, and Move shifts it by an offset. Set and
 * Remove save the map only in edit mode. MapManager reads mapPos, direction and objTypes[0] back
 * when saving.
 */
using UnityEngine;

namespace JinjaW {
  public static class EnterManager {
    public static GameObject go;
    public static Vector3 mapPos;
    public static int direction;

    /// <summary>
    /// 入り口の表示を作る（非表示）
    /// </summary>
    public static void Init(Main main) {
      go = GameObject.Instantiate(main.moPrefab);
      go.SetActive(false);
    }

    /// <summary>
    /// 入り口を配置する
    /// </summary>
    public static void Set(int x, int y, int z, int direction) {
      mapPos = new Vector3(x, y, z);
      EnterManager.direction = direction;
      // If the key is missing, s stays null and the renderer shows nothing.
      UiManager.main.mapSprites.TryGetValue(MapObject.TYPE_ETC + "_" + MapObject.NUM_ETC_ENTER + "_" + direction + "_0_0_0_0", out Sprite s);
      go.GetComponent<SpriteRenderer>().sprite = s;
      go.transform.position = Main.MapToWorld(x, y, z, Main.OBJ_ENTER);
      go.SetActive(true);
      // This slot tells MapManager that an entrance exists and must be saved and treated as
      // standing at mapPos.
      MapManager.objTypes[0] = 1;
      Save();
    }

    /// <summary>
    /// 入り口を削除する
    /// </summary>
    public static void Remove() {
      go.SetActive(false);
      MapManager.objTypes[0] = 0;
      Save();
    }

    /// <summary>
    /// 入り口を移動する
    /// </summary>
    public static void Move(int x, int y, int z) {
      // The arguments are a relative offset, not a position; objTypes and the saved map are left
      // unchanged.
      mapPos = mapPos + new Vector3(x, y, z);
      go.transform.position = Main.MapToWorld((int)mapPos.x, (int)mapPos.y, (int)mapPos.z, Main.OBJ_ENTER);
    }

    static void Save() {
      if (UiManager.main.currentMode == Main.EDIT_MODE) {
        MapManager.SaveMapToLocal();
      }
    }
  }
}
