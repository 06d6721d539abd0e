/*
 * Drives the storage screen. Init groups item numbers by type from the map objects and wires the
 * tab buttons. ShowTab rebuilds one tab's plates from those groups and the live StorageInfo
 * entries, and Update refreshes each plate's count label every frame. plates and plateInfos are
 * filled and cleared together, so index i of one matches index i of the other. Clicking a plate
 * selects its entry and switches from storage mode to edit mode to place it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// 倉庫画面（タブ毎の品目プレート）を管理する
  /// </summary>
  public static class StorageManager {
    /// <summary>
    /// Holds one array per type 1 to 9 at index type - 1, though only the first five tabs have
    /// buttons and views.
    /// </summary>
    public static StorageDisp[][] storageDispsList = new StorageDisp[9][];
    static Main main;
    static int currentTab = 2; // タブ番号 = 種類 - 1。storageTab0-4 / storageView0-4 がタブ0-4（種類1-5）
    static List<GameObject> plates = new List<GameObject>();
    static List<StorageInfo> plateInfos = new List<StorageInfo>();

    /// <summary>
    /// マスタデータから種類毎の品目一覧を作り、タブボタンを登録する
    /// </summary>
    public static async UniTask Init(Main m) {
      main = m;
      for (int tab = 0; tab < storageDispsList.Length; tab++) {
        // The SortedSet drops numbers repeated across directions and keeps them ascending, so
        // plates appear in number order.
        SortedSet<int> numbers = new SortedSet<int>();
        foreach (MapObject mo in MapObjects.mapObjects.Values) {
          if (mo.type == tab + 1) {
            numbers.Add(mo.number);
          }
        }
        List<StorageDisp> disps = new List<StorageDisp>();
        foreach (int n in numbers) {
          disps.Add(new StorageDisp { type = tab + 1, number = n });
        }
        storageDispsList[tab] = disps.ToArray();
      }
      GameObject[] tabs = { main.storageTab0, main.storageTab1, main.storageTab2, main.storageTab3, main.storageTab4 };
      for (int i = 0; i < tabs.Length; i++) {
        // Copying the loop index gives each listener its own tab value instead of the final value
        // of i.
        int tab = i;
        Button b = tabs[i].GetComponent<Button>();
        // Clearing first keeps a second Init from adding a second listener to the same button.
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => ShowTab(tab));
      }
    }

    /// <summary>
    /// 倉庫の所持数を増減する（総数は変えない）
    /// </summary>
    public static void AddObject(int type, int number, int add) {
      // Changes only the in-memory count; nothing is saved here.
      StorageInfoManager.Get(type, number).count += add;
    }

    /// <summary>
    /// 倉庫画面を表示する
    /// </summary>
    public static void StartParts() {
      main.storageParts.SetActive(true);
      ShowTab(currentTab);
    }

    /// <summary>
    /// 倉庫画面を閉じる
    /// </summary>
    public static void EndParts() {
      ClearPlates();
      main.storageParts.SetActive(false);
    }

    /// <summary>
    /// 表示中のプレートの所持数を更新する
    /// </summary>
    public static void Update(float dTime) {
      for (int i = 0; i < plates.Count; i++) {
        // Reads the live count through the stored entry every frame, so a change made by AddObject
        // shows without rebuilding the tab.
        plates[i].GetComponent<Text>().text = "" + plateInfos[i].count;
      }
    }

    static void ClearPlates() {
      foreach (GameObject go in plates) {
        Object.Destroy(go);
      }
      plates.Clear();
      plateInfos.Clear();
    }

    static void ShowTab(int tab) {
      currentTab = tab;
      // Old plates are destroyed before the new tab is built, so both lists hold only the current
      // tab.
      ClearPlates();
      GameObject[] views = { main.storageView0, main.storageView1, main.storageView2, main.storageView3, main.storageView4 };
      for (int i = 0; i < views.Length; i++) {
        views[i].SetActive(i == tab);
      }
      List<StorageDisp> disps = new List<StorageDisp>(storageDispsList[tab]);
      if (tab == MapObject.TYPE_ETC - 1) { // その他のタブには魔獣（戦闘の敵6_2を除く）・水神鏡・神社も並べる
        disps.AddRange(storageDispsList[MapObject.TYPE_BEAST - 1]);
        // Beast number 2 is removed after the beast list is appended, so it never shows even
        // though Init collected it.
        disps.RemoveAll(d => d.type == MapObject.TYPE_BEAST && d.number == 2);
        disps.AddRange(storageDispsList[MapObject.TYPE_SUIJINKYO - 1]);
        disps.AddRange(storageDispsList[MapObject.TYPE_SHRINE - 1]);
      }
      foreach (StorageDisp disp in disps) {
        StorageInfo info = StorageInfoManager.Get(disp.type, disp.number);
        if (info.count <= 0 && (disp.type == StorageInfoManager.TYPE_BUILDING || disp.type == StorageInfoManager.TYPE_TREE)) { // 建物と木は持っているものだけ
          continue;
        }
        GameObject plate = Object.Instantiate(main.platePrefab);
        plate.name = "plate_" + disp.type + "_" + disp.number;
        plate.transform.SetParent(views[tab].transform);
        // Lays plates out in rows of four, 64 pixels apart, by the count of plates already shown,
        // so skipped items leave no gaps. The sixth plate (count 5) lands at x = -96 + 64 = -32, y
        // = -64.
        plate.transform.localPosition = new Vector3(-96 + plates.Count % 4 * 64, -(plates.Count / 4) * 64, 0);
        plate.SetActive(true);
        plate.GetComponent<Text>().text = "" + info.count;
        // info is declared inside the loop, so each listener keeps its own entry.
        plate.GetComponent<Button>().onClick.AddListener(() => OnClickPlate(info));
        plates.Add(plate);
        plateInfos.Add(info);
      }
    }

    static async void OnClickPlate(StorageInfo info) {
      main.selectedStorageInfo = info;
      // The lookup uses direction 0, so every number shown needs a direction-0 key in MapObjects
      // or this throws.
      main.selectedMapObject = MapObjects.mapObjects[info.type + "_" + info.number + "_0"];
      main.selectedMapChipIndex = -1;
      // InitPutLevel is awaited first, so the mode switch happens only after it completes.
      await main.InitPutLevel();
      main.EndStorageMode();
      main.StartEditMode();
    }
  }
}
