/*
 * Owns the screen's groups of UI parts, the chip selector and the handlers for the action buttons
 * over a tapped object. Init must run first: it stores main, builds the parts table that the index
 * constants address and anchors the groups to the screen corners. InitUiParts then hides
 * everything and builds the selector. StartParts and EndParts show or hide a whole group and
 * record a state that GetState reads back. The button handlers all read main.tapObjectInfo and
 * hand the work to other managers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace JinjaW {
  /// <summary>
  /// 画面の部品(パーツ)の管理
  /// </summary>
  public static class UiManager {
    /// <summary>
    /// SetActives returns STATE_OPEN for shown parts and STATE_OPENING for hidden ones, so a hidden
    /// group reads as STATE_OPENING.
    /// </summary>
    public const int STATE_OPENING = 0;
    public const int STATE_OPEN = 1;
    /// <summary>
    /// These are indices into parts and states, and each must stay below 10, the size of both.
    /// </summary>
    public const int RIGHT_UP_PARTS = 0;
    public const int LEFT_UP_DOWN_PARTS = 1;
    public const int RIGHT_DOWN_PARTS = 2;
    public const int RECT_CURSOR_CENTER = 3;
    public const int EDIT_RIGHT_PARTS = 4;
    public const int EDIT_LEFT_PARTS = 5;
    public const int EDIT_RECT_CURSOR_CENTER = 6;
    public const int EDIT_OP_PARTS = 7;
    public const int BATTLE_RIGHT_UP_PARTS = 8;
    public const int BATTLE_RIGHT_DOWN_PARTS = 9;
    public const int DENOMINATION_TYPE_COIN = 0;
    public const int DENOMINATION_TYPE_PRAYER = 1;
    public static Main main;
    static GameObject[][] parts;
    static int[] states = new int[10];
    /// <summary>
    /// The order matches currentDrawMode 0 to 3, which OnClickDrawModeBtn cycles through.
    /// </summary>
    static readonly string[] DRAW_MODE_NAMES = { "書く", "消す", "スライド", "ポイント" };
    /// <summary>
    /// Indexed by map object type, with index 0 left blank.
    /// </summary>
    static readonly string[] TYPE_NAMES = { "", "地面", "段差", "建物", "木", "その他", "魔獣", "職員", "水神鏡", "神社" };

    /// <summary>
    /// 初期化(パーツを画面の大きさに合わせて配置)
    /// </summary>
    public static void Init(Main m) {
      main = m;
      // Each group is shown and hidden together. The edit-right group also holds the upper-right
      // edit parts, and the battle upper-right group holds the enemy life bar.
      parts = new[] {
        new[] { m.statusParts }, new[] { m.leftParts }, new[] { m.rightParts }, new[] { m.centerParts },
        new[] { m.editRightParts, m.editRightUpParts }, new[] { m.editLeftParts }, new[] { m.rectc },
        new[] { m.editOpParts }, new[] { m.battleRightUpParts, m.enemyLifeBar }, new[] { m.battleRightParts }
      };
      int w = Screen.width;
      int h = Screen.height;
      // Upper-right groups are placed at the screen's top-right corner.
      foreach (GameObject go in new[] { m.statusParts, m.editRightUpParts, m.battleRightUpParts }) {
        go.transform.localPosition = new Vector3(w, h, 0);
      }
      // Lower-right groups sit at the bottom-right corner.
      foreach (GameObject go in new[] { m.rightParts, m.editRightParts, m.battleRightParts }) {
        go.transform.localPosition = new Vector3(w, 0, 0);
      }
      m.leftParts.transform.localPosition = new Vector3(0, 0, 0);
      m.editLeftParts.transform.localPosition = new Vector3(0, 0, 0);
      // The edit operation parts sit at bottom centre; integer division turns a width of 1125 into
      // x = 562.
      m.editOpParts.transform.localPosition = new Vector3(w / 2, 0, 0);
    }

    /// <summary>
    /// 全パーツとウィンドウを非表示にし、チップ選択を作る
    /// </summary>
    public static void InitUiParts() {
      for (int i = 0; i < parts.Length; i++) {
        // Ending every group leaves each state at STATE_OPENING.
        EndParts(i);
      }
      SetActives(false, main.blockPlate, main.messagePlate, main.savePlate, main.errorPlate, main.mapSelector,
        main.storageParts, main.staffListParts, main.staffListBlockPlate, main.shopParts, main.shopBlockPlate, main.creditParts, main.creditBlockPlate,
        main.battleLevelUpPlate, main.tutorialArrow1, main.tutorialArrow2, main.tutorialArrow3, main.tutorialArrow4,
        main.dailyBonusBtnR, main.presentBoxBtnR, main.eventBtnR, main.smallPlate, main.smallBlockPlate,
        main.staffPlate, main.staffBlockPlate, main.buildingPlate, main.buildingBlockPlate, main.etcPlate, main.etcBlockPlate,
        main.genePlate, main.geneBlockPlate, main.absencePlate, main.dailyPlate, main.hoohPlate,
        main.eventSelectPlate, main.eventSelectBlockPlate, main.configPlate, main.configBlockPlate,
        main.configEtcPlate, main.configEtcBlockPlate, main.configSoundPlate, main.configSoundBlockPlate,
        main.configSpeedPlate, main.configSpeedBlockPlate);
      int chipIndex = 0;
      foreach (KeyValuePair<string, Sprite> kv in main.mapSprites) {
        // The dummy sprite gets no selector entry.
        if (kv.Key == Main.RSC_DUMMY) {
          continue;
        }
        string key = kv.Key;
        // The key must have at least seven underscore-separated fields: type, number and
        // direction, which name the map object, then anim and the cx, cy, cz offsets. byte.Parse
        // throws on a field that is not a number from 0 to 255.
        string[] k = key.Split('_');
        MapObject mo = MapObjects.mapObjects[k[0] + "_" + k[1] + "_" + k[2]];
        byte anim = byte.Parse(k[3]);
        byte cx = byte.Parse(k[4]);
        byte cy = byte.Parse(k[5]);
        byte cz = byte.Parse(k[6]);
        // Sixteen chips go in each row, 40 pixels apart, with rows 64 pixels down. chipIndex 17
        // sits at (40, -64), its upload button 40 below that and its reload button 16 to the right
        // of the upload button.
        Vector3 pos = new Vector3((chipIndex % 16) * 40, -(chipIndex / 16) * 64, 0);
        GameObject sel = AddChip(main.selectorPrefab, "selector_", key, pos);
        sel.GetComponent<Image>().sprite = kv.Value;
        sel.transform.sizeDelta = new Vector2(kv.Value.rect.width, kv.Value.rect.height);
        // mo, anim and the offsets are declared inside the loop, so each button keeps the values
        // of its own chip.
        AddChip(main.uploadBtnPrefab, "upload_", key, pos + new Vector3(0, -40, 0)).GetComponent<Button>().onClick
          .AddListener(() => main.OnClickUploadBtn(mo.type, mo.number, mo.direction, anim, cx, cy, cz));
        AddChip(main.reloadBtnPrefab, "reload_", key, pos + new Vector3(16, -40, 0)).GetComponent<Button>().onClick
          .AddListener(() => main.OnClickReloadBtn(mo, anim));
        chipIndex++;
      }
      main.levelUpBtn.GetComponent<Button>().onClick.AddListener(OnClickLevelUpBtn);
      main.moveBtn.GetComponent<Button>().onClick.AddListener(OnClickMoveBtn);
      main.walkBtn.GetComponent<Button>().onClick.AddListener(OnClickWalkBtn);
      main.infoBtn.GetComponent<Button>().onClick.AddListener(OnClickInfoBtn);
      main.editDeleteBtnIcon.GetComponent<Button>().onClick.AddListener(OnClickDrawModeBtn);
    }

    /// <summary>
    /// 描画モードボタン（書く→消す→スライド→ポイント→書く）
    /// </summary>
    static void OnClickDrawModeBtn() {
      // Wraps back to 0 after the last mode, so 3 becomes 0.
      main.currentDrawMode = (main.currentDrawMode + 1) % DRAW_MODE_NAMES.Length;
      main.ChangeRectCursorColor(main.rectc, main.currentDrawMode);
      ChangeEditDeleteBtnImage(main.currentDrawMode);
    }

    /// <summary>
    /// レベルアップボタン（建物は大工の作業を、職員はレベルアップを始める）
    /// </summary>
    static void OnClickLevelUpBtn() {
      TapObjectInfo t = main.tapObjectInfo;
      // A staff character comes first. Otherwise a building chip starts work only while
      // isLevelUpShort is false, and anything else is ignored.
      if (t.chara != null && t.chara.charaType == Character.STAFF_TYPE) {
        StaffManager.StartLevelUp(t.chara.detailNo);
      } else if (t.mc != null && t.mc.mo.isBuilding() && !main.isLevelUpShort) {
        WorkerManager.StartWork(t.mc);
      }
    }

    /// <summary>
    /// 移動ボタン（対象を選んだ編集モードにし、次の書き込みで移す。職員は移せない）
    /// </summary>
    static void OnClickMoveBtn() {
      TapObjectInfo t = main.tapObjectInfo;
      MapObject mo;
      int mci;
      // A map chip moves from its origin chip. An entrance or walk destination moves from its
      // stored position, with a map object built from its direction. Anything else, such as a lone
      // character, returns before edit mode starts.
      if (t.mc != null) {
        mo = t.mc.mo;
        mci = t.GetOriginMci();
      } else if (t.isEnter || t.isSanpo) {
        mci = MapManager.ToMci(t.isEnter ? EnterManager.mapPos : SanpoManager.mapPos);
        mo = MapObjects.mapObjects[MapObject.TYPE_ETC + "_" + (t.isEnter ? MapObject.NUM_ETC_ENTER + "_" + EnterManager.direction : MapObject.NUM_ETC_SANPO + "_" + SanpoManager.direction)];
      } else {
        return;
      }
      // The selection is assigned after StartEditMode, so whatever that call leaves in these
      // fields is replaced. A null storage entry with a real chip index sets this apart from
      // placing from storage, where OnClickPlate sets an entry and -1.
      main.StartEditMode();
      main.selectedMapObject = mo;
      main.selectedStorageInfo = null;
      main.selectedMapChipIndex = mci;
    }

    /// <summary>
    /// 散歩ボタン（職員が散歩先へのルートを歩く。散歩先が無ければ何もしない）
    /// </summary>
    static void OnClickWalkBtn() {
      // Needs a tapped character. isWalkRoute turns on only when MapManager.objTypes[10] is
      // non-zero and is set false otherwise.
      main.tapObjectInfo.chara.isWalkRoute = MapManager.objTypes[10] != 0;
    }

    /// <summary>
    /// 情報ボタン（対象の種類のウィンドウに、種類と番号、建物・職員はレベル/最大レベルを表示する）
    /// </summary>
    static void OnClickInfoBtn() {
      TapObjectInfo t = main.tapObjectInfo;
      Character c = t.chara;
      // A staff character shows its level outside battle; in battle it falls through to the small
      // window like any other character.
      if (c != null && c.charaType == Character.STAFF_TYPE && main.currentMode != Main.BATTLE_MODE) {
        StaffInfo s = StaffManager.staffs[c.detailNo];
        StaffWindow.Disp(TYPE_NAMES[MapObject.TYPE_CHARA] + " " + c.number + " Lv " + s.level + "/" + s.maxLevel);
      } else if (c != null) {
        // Characters that are neither staff nor beasts are labelled 参拝者.
        SmallWindow.Disp((c.charaType == Character.STAFF_TYPE ? TYPE_NAMES[MapObject.TYPE_CHARA] : c.charaType == Character.BEAST_TYPE ? TYPE_NAMES[MapObject.TYPE_BEAST] : "参拝者") + " " + c.number);
      } else if (t.mc == null) {
        EtcWindow.Disp(TYPE_NAMES[MapObject.TYPE_ETC] + " " + (t.isEnter ? MapObject.NUM_ETC_ENTER : MapObject.NUM_ETC_SANPO));
      } else if (t.mc.mo.isBuilding() || t.mc.mo.isTree()) {
        // Buildings and trees both use the PutBuilding at the chip's pbi, but only buildings show
        // level and max level.
        PutBuilding pb = PutBuildingManager.putBuildings[t.mc.pbi];
        BuildingWindow.Disp(TYPE_NAMES[t.mc.mo.type] + " " + t.mc.mo.number + (t.mc.mo.isBuilding() ? " Lv " + pb.level + "/" + pb.maxLevel : ""));
      } else {
        EtcWindow.Disp(TYPE_NAMES[t.mc.mo.type] + " " + t.mc.mo.number);
      }
    }

    static GameObject AddChip(GameObject prefab, string prefix, string key, Vector3 pos) {
      // Clones the prefab under chipSelector and names it with the prefix plus the sprite key.
      GameObject go = Object.Instantiate(prefab);
      go.name = prefix + key;
      go.transform.SetParent(main.chipSelector.transform);
      go.transform.localPosition = pos;
      return go;
    }

    /// <summary>
    /// まとめて表示/非表示し、その状態(STATE_OPEN/STATE_OPENING)を返す
    /// </summary>
    public static int SetActives(bool on, params GameObject[] gos) {
      // The params array takes any number of objects, including none, in which case only the state
      // is returned.
      foreach (GameObject go in gos) {
        go.SetActive(on);
      }
      return on ? STATE_OPEN : STATE_OPENING;
    }

    /// <summary>
    /// パーツの表示
    /// </summary>
    public static void StartParts(int p) {
      // Both StartParts and EndParts store the returned state, so GetState reflects the last call
      // for that group.
      states[p] = SetActives(true, parts[p]);
    }

    /// <summary>
    /// パーツの非表示
    /// </summary>
    public static void EndParts(int p) {
      states[p] = SetActives(false, parts[p]);
    }

    /// <summary>
    /// パーツの状態
    /// </summary>
    public static int GetState(int p) {
      return states[p];
    }

    /// <summary>
    /// タップしたキャラに中央パーツを追従させる
    /// </summary>
    public static void Update(float dTime) {
      Character chara = main.tapObjectInfo?.chara;
      // Does nothing unless there is a tapped character with a live object.
      if (chara == null || chara.go == null) {
        return;
      }
      int ppu = main.mainCamera.GetComponent<PixelPerfectCamera>().assetsPPU;
      Vector3 d = chara.go.transform.position - main.mainCamera.transform.position;
      // Turns the world offset from the camera into screen pixels. With a PPU of 32, a character 2
      // units right of the camera on a 1080-wide screen puts the parts at x = 64 + 540 = 604.
      main.centerParts.transform.position = new Vector3(d.x * ppu + Screen.width / 2, d.y * ppu + Screen.height / 2, 0);
    }

    /// <summary>
    /// 選択中のレベルの表示
    /// </summary>
    public static void SetSelectedLevel(int level) {
      main.opLevelPanel.GetComponent<Text>().text = "" + level;
    }

    /// <summary>
    /// 選択中の最大レベルの表示
    /// </summary>
    public static void SetSelectedMaxLevel(int maxLevel) {
      main.maxPanel.GetComponent<Text>().text = "" + maxLevel;
    }

    /// <summary>
    /// レベルアップに必要な数と種類の表示(足りない時は赤)
    /// </summary>
    public static void SetLevelUpMaterialNumber(double mn, int type, int maxWidthType) {
      Text t = main.levelUpTypeIcon.GetComponent<Text>();
      // Type 2 shows only the working label; 0 is coin, 1 is prayer and any other value is stone.
      t.text = type == 2 ? "作業中" : mn + " " + (type == DENOMINATION_TYPE_COIN ? "コイン" : type == DENOMINATION_TYPE_PRAYER ? "祈り" : "石");
      // The text turns red only when maxWidthType is exactly 60, and white otherwise.
      t.color = maxWidthType == 60 ? new Color(1, 0, 0) : Color.white;
    }

    /// <summary>
    /// 水ボタンの表示切替
    /// </summary>
    public static void ChangeWaterBtnImage(bool on) {
      main.waterBtnIcon.GetComponent<Text>().text = on ? "on" : "off";
    }

    /// <summary>
    /// 編集の描画モードボタンの表示切替
    /// </summary>
    public static void ChangeEditDeleteBtnImage(int drawMode) {
      // drawMode must be 0 to 3, or the array index throws.
      main.editDeleteBtnIcon.GetComponent<Text>().text = DRAW_MODE_NAMES[drawMode];
    }
  }
}
