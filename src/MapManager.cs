/*
 * Reads and writes the map file for the current map number and keeps the totals derived from it.
 * LoadMapFromLocal clears every chip, loads placed buildings, decodes eight run-length byte layers
 * and passes each origin cell to the matching manager. SaveMapToLocal does the reverse and adds
 * the entrance, the SanpoManager spot and beasts, which are not in mapChips. CalcPower sums
 * building levels into power, addCoin and addPrayer. The visibility helpers hide ground or sea
 * cells covered from above.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// マップ（&lt;番号&gt;.jm）の読み書き、配置の集計、地面の表示を管理する
  /// </summary>
  public static class MapManager {
    const int MAP_SIZE = Main.MAP_SIZE_X * Main.MAP_SIZE_Y;
    const int MAP_SIZE_3 = MAP_SIZE * Main.MAP_SIZE_Z;
    /// <summary>
    /// Layers per cell: type, number, direction, cx, cy, cz and pbi, plus an eighth layer that is
    /// read back as the last argument to PutMapObject.
    /// </summary>
    const int ARR_NUM = 8;
    /// <summary>
    /// Read buffer sized for eight raw layers plus the header; a larger file is read only up to
    /// this size.
    /// </summary>
    public static byte[] tmpData = new byte[MAP_SIZE_3 * ARR_NUM + 64];
    /// <summary>
    /// Slot 0 is nonzero while an entrance is placed, and slot 10 while a SanpoManager spot is
    /// placed.
    /// </summary>
    public static int[] objTypes = new int[11];
    public static int basePower;
    public static int power;
    public static int addCoin;
    public static int addPrayer;
    static Main main;
    /// <summary>
    /// True only inside LoadMapFromLocal; the EnterManager and SanpoManager calls it makes then
    /// skip SaveMapToLocal and do not write a half-built map.
    /// </summary>
    static bool isLoading;

    static string FilePath(int mapNumber) {
      return Path.Combine(Application.persistentDataPath, mapNumber + ".jm");
    }

    /// <summary>
    /// 配置建物のレベルから力・コイン・祈りの増加量を計算し、力を表示する
    /// </summary>
    public static void CalcPower() {
      basePower = addCoin = addPrayer = 0;
      foreach (MapChip mc in main.mapChips) {
        // Counts each building once, at its origin cell with a nonzero pbi; the other cells of the
        // same building have a nonzero cx, cy or cz.
        if (mc.mo == null || !mc.mo.isBuilding() || mc.pbi == 0 || mc.cx + mc.cy + mc.cz != 0) {
          continue;
        }
        int level = PutBuildingManager.putBuildings[mc.pbi].level;
        basePower += level;
        // For example, a level 3, grade 2 building adds 3 to power, and 6 to addPrayer if its
        // material type is prayer, otherwise 6 to addCoin.
        if (mc.mo.mog.GetMaterialType() == MaterialOriginGrowth.MATERIAL_TYPE_PRAYER) {
          addPrayer += level * mc.mo.mog.grade;
        } else {
          addCoin += level * mc.mo.mog.grade;
        }
      }
      power = basePower;
      main.powerPanel.GetComponent<Text>().text = "" + power;
    }

    /// <summary>
    /// 表示中のマップ（入り口・散歩先・魔獣を含む）と配置建物を保存する
    /// </summary>
    public static void SaveMapToLocal() {
      // Skipped while loading and before Init has supplied main.
      if (isLoading || main == null || main.mapChips == null) {
        return;
      }
      byte[][] arrs = new byte[ARR_NUM][];
      for (int i = 0; i < ARR_NUM; i++) {
        arrs[i] = new byte[MAP_SIZE_3];
      }
      for (int mci = 0; mci < MAP_SIZE_3; mci++) {
        MapChip mc = main.mapChips[mci];
        if (mc.mo != null) {
          // Every occupied cell is written, not only origins; loading ignores the non-origin
          // cells.
          SetChip(arrs, mci, mc.mo.type, mc.mo.number, mc.mo.direction, mc.cx, mc.cy, mc.cz, mc.pbi);
        }
      }
      // The entrance, the SanpoManager spot and beasts are not in mapChips, so they are written as
      // extra chips at their positions with zero offsets and zero pbi.
      if (objTypes[0] != 0) {
        SetChip(arrs, ToMci(EnterManager.mapPos), MapObject.TYPE_ETC, MapObject.NUM_ETC_ENTER, EnterManager.direction, 0, 0, 0, 0);
      }
      if (objTypes[10] != 0) {
        SetChip(arrs, ToMci(SanpoManager.mapPos), MapObject.TYPE_ETC, MapObject.NUM_ETC_SANPO, SanpoManager.direction, 0, 0, 0, 0);
      }
      foreach (Character c in CharacterManager.characters.Values) {
        if (c.charaType == Character.BEAST_TYPE) {
          SetChip(arrs, ToMci(c.gamePos), MapObject.TYPE_BEAST, c.number, c.direction, 0, 0, 0, 0);
        }
      }
      // Layers are encoded one after another into a single body so that each encoded length can go
      // into the header.
      MemoryStream body = new MemoryStream();
      int[] lens = new int[ARR_NUM];
      for (int i = 0; i < ARR_NUM; i++) {
        long start = body.Length;
        Encode(arrs[i], body);
        lens[i] = (int)(body.Length - start);
      }
      using (BinaryWriter bw = new BinaryWriter(new FileStream(FilePath(BaseInfoManager.mapNumber), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {
        // Header: "JM", version 4 and a zero byte, then cells per layer and layer count as 32-bit
        // ints, then eight 32-bit encoded lengths, then the body.
        bw.Write(new byte[] { (byte)'J', (byte)'M', 4, 0 });
        bw.Write(MAP_SIZE);
        bw.Write(Main.MAP_SIZE_Z);
        foreach (int len in lens) {
          bw.Write(len);
        }
        bw.Write(body.ToArray());
      }
      PutBuildingManager.SaveToLocalSync();
    }

    /// <summary>
    /// マップ座標のチップのインデックス
    /// </summary>
    public static int ToMci(Vector3 p) {
      // x varies fastest, then y, then z; LoadMapFromLocal and TakeMoving use the inverse.
      return (int)p.x + (int)p.y * Main.MAP_SIZE_X + (int)p.z * MAP_SIZE;
    }

    static void SetChip(byte[][] arrs, int mci, int type, int number, int direction, int cx, int cy, int cz, int pbi) {
      // Positions outside the map are dropped, for example a beast whose gamePos is out of range.
      if (mci < 0 || mci >= MAP_SIZE_3) {
        return;
      }
      int[] v = { type, number, direction, cx, cy, cz, pbi };
      for (int i = 0; i < v.Length; i++) {
        // The cast keeps only the low 8 bits, so each value must fit in 0..255.
        arrs[i][mci] = (byte)v[i];
      }
    }

    // ランレングス：値, 255, 個数（UInt16）で個数分の値
    static void Encode(byte[] a, MemoryStream ms) {
      // Runs of 4 or more, capped at 65535, become 4 bytes, so 7,7,7,7,7 becomes 7,255,5,0.
      // Shorter runs are copied as they are, so 3,3 stays 3,3.
      for (int i = 0; i < a.Length;) {
        int n = 1;
        while (i + n < a.Length && a[i + n] == a[i] && n < ushort.MaxValue) {
          n++;
        }
        if (n >= 4) {
          ms.Write(new byte[] { a[i], 255, (byte)n, (byte)(n >> 8) }, 0, 4);
        } else {
          for (int k = 0; k < n; k++) {
            ms.WriteByte(a[i]);
          }
        }
        i += n;
      }
    }

    // Main.FixStorageと同じ読み方で、長さlenの符号化を展開する
    static void Decode(byte[] d, int p, int len, byte[] a) {
      int end = p + len;
      int j = 0;
      // Stops at the end of this layer's encoded bytes or when the layer array is full.
      while (p < end && j < a.Length) {
        // The marker follows the value already copied, so only n - 1 more copies are written:
        // 7,255,5,0 yields five 7s. p += 3 skips the marker and the two count bytes.
        if (d[p] == 255) {
          int n = d[p + 1] | d[p + 2] << 8;
          for (int k = 1; k < n && j < a.Length; k++) {
            a[j++] = d[p - 1];
          }
          p += 3;
        } else {
          a[j++] = d[p++];
        }
      }
    }

    /// <summary>
    /// 初期化する
    /// </summary>
    public static void Init(Main m) {
      main = m;
    }

    /// <summary>
    /// マップを読み込み、各オブジェクトとキャラのいない職員を配置し、配置数・力を数える（ファイルが無ければ空のマップ）
    /// </summary>
    public static async UniTask LoadMapFromLocal(MapChip[] mapChips, short mapNumber) {
      // Set first so that the Remove and Set calls on EnterManager and SanpoManager during loading
      // do not save the map.
      isLoading = true;
      EnterManager.Remove();
      SanpoManager.Remove();
      for (int i = 0; i < MAP_SIZE_3; i++) {
        // Chips are created on the first load and reused afterwards; Clear destroys their old
        // display objects.
        if (mapChips[i] == null) {
          mapChips[i] = new MapChip();
        } else {
          mapChips[i].Clear();
        }
      }
      Array.Clear(objTypes, 0, objTypes.Length);
      Array.Clear(PutCount.counts, 0, PutCount.counts.Length);
      // Loaded before objects are placed, because the counting below indexes putBuildings by pbi.
      PutBuildingManager.LoadFromLocal(mapNumber);

      byte[][] arrs = new byte[ARR_NUM][];
      for (int i = 0; i < ARR_NUM; i++) {
        arrs[i] = new byte[MAP_SIZE_3];
      }
      int length = 0;
      if (File.Exists(FilePath(mapNumber))) {
        using (FileStream fs = new FileStream(FilePath(mapNumber), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
          // A missing file leaves length at 0, so every layer stays zero and the map loads empty.
          length = await fs.ReadAsync(tmpData, 0, (int)Math.Min(fs.Length, tmpData.Length));
        }
      }
      if (length > 4) {
        byte[] d = tmpData;
        // Headers below version 4 store the two size fields in 2 bytes each; version 1 has six
        // layers and version 2 has seven.
        int version = d[2];
        int h = version >= 4 ? 4 : 2;
        int rc = version == 1 ? ARR_NUM - 2 : (version == 2 ? ARR_NUM - 1 : ARR_NUM);
        // Start of the body: version 4 gives 4 + 4 + 4 + 4 * 8 = 44, and version 1 gives 4 + 2 + 2
        // + 4 * 6 = 32.
        int p = 4 + h + h + 4 * rc;
        // Layers that an older file lacks stay all zero.
        for (int i = 0; i < rc; i++) {
          int len = BitConverter.ToInt32(d, 4 + h + h + 4 * i);
          Decode(d, p, len, arrs[i]);
          p += len;
        }
      }

      for (int mci = 0; mci < MAP_SIZE_3; mci++) {
        // Skips empty cells and every cell that is not an object's origin.
        if (arrs[0][mci] == 0 || arrs[1][mci] == 0 || arrs[3][mci] + arrs[4][mci] + arrs[5][mci] != 0) {
          continue;
        }
        // Type, number and direction combinations that are not in the master data are skipped.
        if (!MapObjects.mapObjects.TryGetValue(arrs[0][mci] + "_" + arrs[1][mci] + "_" + arrs[2][mci], out MapObject mo)) {
          continue;
        }
        // Inverse of ToMci.
        int x = mci % Main.MAP_SIZE_X;
        int y = mci / Main.MAP_SIZE_X % Main.MAP_SIZE_Y;
        int z = mci / MAP_SIZE;
        int pbi = arrs[6][mci];
        // The entrance, SanpoManager spot, water sources, shrines, suijinkyo and beasts go to
        // their own managers; everything else goes on the grid through PutMapObject.
        if (mo.isEtc() && mo.number == MapObject.NUM_ETC_ENTER) {
          EnterManager.Set(x, y, z, mo.direction);
        } else if (mo.isEtc() && mo.number == MapObject.NUM_ETC_SANPO) {
          SanpoManager.Set(x, y, z, mo.direction);
        } else if (mo.isWaterSrc()) {
          WaterManager.SetWaterSrc(mo.direction, x, y, z, main);
        } else if (ShrineManager.isShrine(mo)) {
          ShrineManager.Set(x, y, z, mo.number, mo.direction, main);
        } else if (mo.isSuijinkyo()) {
          SuijinkyoManager.Set(x, y, z, mo.number, mo.direction, main);
        } else if (mo.type == MapObject.TYPE_BEAST) {
          CharacterManager.Set(x, y, z, mo.number, mo.direction, main);
        } else {
          main.PutMapObject(mo, x, y, z, arrs[7][mci], pbi);
          // Trees, and buildings above level 0, add to the grade counts.
          if (mo.isTree() || (mo.isBuilding() && PutBuildingManager.putBuildings[pbi].level > 0)) {
            PutCount.AddGradeCount(mo.mog.grade, 1);
          }
        }
      }
      // These run after placement because they read the finished grid.
      CalcPower();
      InitVisibles();
      StaffManager.PlaceStaffs();
      isLoading = false;
    }

    /// <summary>
    /// 編集の配置・削除を倉庫に反映して保存し、力を計算し直す
    /// </summary>
    public static void SetEditPutInfo(EditPutInfo info) {
      bool isBuilding = info.type == StorageInfoManager.TYPE_BUILDING;
      if (info.putType == EditPutInfo.PUT_TYPE_PUT) {
        // Putting takes one from storage, and for a building with a nonzero stackIndex it also
        // pops the top stacked entry.
        StorageManager.AddObject(info.type, info.number, -1);
        if (isBuilding && StorageInfoManager.Get(info.type, info.number).stackIndex > 0) {
          StorageStackManager.Pop(info.type, info.number);
        }
      } else {
        // Removing returns one to storage, and for a building it pushes its level and maxLevel
        // onto the stack.
        StorageManager.AddObject(info.type, info.number, 1);
        if (isBuilding) {
          StorageStackManager.Push(info.type, info.number, info.level, info.maxLevel);
        }
      }
      StorageInfoManager.SaveToLocalSync(info.type);
      PutBuildingManager.SaveToLocalSync();
      CalcPower();
      SaveMapToLocal();
    }

    /// <summary>
    /// 移動ボタンで選んだオブジェクトをx,y,zに置く時、移動中をx,y,zにして元の起点を返す（移動中でなければnull）
    /// </summary>
    public static Vector3? TakeMoving(int x, int y, int z) {
      int mci = main.selectedMapChipIndex;
      // Only an edit-mode move qualifies: nothing from storage is selected, a chip is selected,
      // and that chip still holds the selected object.
      if (main.currentMode != Main.EDIT_MODE || main.selectedStorageInfo != null || mci < 0 || main.mapChips[mci].mo != main.selectedMapObject) {
        return null;
      }
      // The selection follows the object to its new origin, and the old origin is rebuilt from mci
      // as (mci % X, mci / X % Y, mci / (X * Y)).
      main.selectedMapChipIndex = x + y * Main.MAP_SIZE_X + z * MAP_SIZE;
      return new Vector3(mci % Main.MAP_SIZE_X, mci / Main.MAP_SIZE_X % Main.MAP_SIZE_Y, mci / MAP_SIZE);
    }

    /// <summary>
    /// moをx,y,zに置けるか（全チップがマップ内で、空か移動中のオブジェクト（pbi &gt; 0）のもので、入り口・散歩先・魔獣の位置でない）
    /// </summary>
    public static bool isPuttable(MapObject mo, int x, int y, int z, int pbi) {
      // The whole footprint must fit; for example, an object 2 cells wide at x = MAP_SIZE_X - 1
      // fails.
      if (x < 0 || y < 0 || z < 0 || x + mo.wx > Main.MAP_SIZE_X || y + mo.wy > Main.MAP_SIZE_Y || z + mo.wz > Main.MAP_SIZE_Z) {
        return false;
      }
      for (int cz = 0; cz < mo.wz; cz++) {
        for (int cy = 0; cy < mo.wy; cy++) {
          for (int cx = 0; cx < mo.wx; cx++) {
            int mci = x + cx + (y + cy) * Main.MAP_SIZE_X + (z + cz) * MAP_SIZE;
            MapChip mc = main.mapChips[mci];
            // A cell is blocked if it holds another object, or if an entrance, SanpoManager spot
            // or beast stands on it. Cells holding the object being moved, with the same nonzero
            // pbi, count as free.
            if (mc.mo != null && !(pbi > 0 && mc.pbi == pbi) || isStandAt(mci, mo)) {
              return false;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// 入り口・散歩先・魔獣（mapChipsに無い）がmciのチップに立っているか（置くmoがその入り口・散歩先なら除く。置けるか、スライドの端、魔獣の歩く先の判定用）
    /// </summary>
    public static bool isStandAt(int mci, MapObject mo = null) {
      bool isEtc = mo != null && mo.isEtc();
      // Positions are compared as chip indexes, and each of the three checks applies only while
      // that thing exists.
      return objTypes[0] != 0 && ToMci(EnterManager.mapPos) == mci && !(isEtc && mo.number == MapObject.NUM_ETC_ENTER)
        || objTypes[10] != 0 && ToMci(SanpoManager.mapPos) == mci && !(isEtc && mo.number == MapObject.NUM_ETC_SANPO)
        || CharacterManager.characters.Values.Any(c => c.charaType == Character.BEAST_TYPE && ToMci(c.gamePos) == mci);
    }

    static MapChip GetChip(int x, int y, int z) {
      // Only z is range-checked, so callers must pass x and y inside the map; null stands for no
      // layer above or below.
      if (z < 0 || z >= Main.MAP_SIZE_Z) {
        return null;
      }
      return main.mapChips[x + y * Main.MAP_SIZE_X + z * MAP_SIZE];
    }

    static void SetActive(MapChip mc, bool active) {
      // Only ground and sea cells change visibility; other objects stay shown.
      if (mc != null && mc.go != null && mc.isGroundSea()) {
        mc.go.SetActive(active);
      }
    }

    /// <summary>
    /// 地面・海を置いた時、下の地面・海を隠し、上が地面・海なら自分を隠す
    /// </summary>
    public static void SetVisibleByPut(int x, int y, int z) {
      // The cell below is now covered, and this cell is hidden if something already covers it from
      // above.
      SetActive(GetChip(x, y, z - 1), false);
      MapChip up = GetChip(x, y, z + 1);
      if (up != null && up.isGroundSea()) {
        SetActive(GetChip(x, y, z), false);
      }
    }

    /// <summary>
    /// 地面・海を消す時、下の地面・海を表示する
    /// </summary>
    public static void SetVisibleByRemove(int x, int y, int z) {
      // The removed cell no longer covers the one below it.
      SetActive(GetChip(x, y, z - 1), true);
    }

    /// <summary>
    /// 上に地面・海がある地面・海を隠し、他を表示する
    /// </summary>
    public static void InitVisibles() {
      for (int mci = 0; mci < MAP_SIZE_3; mci++) {
        // The top layer has no cell above it, so it stays shown.
        MapChip up = mci + MAP_SIZE < MAP_SIZE_3 ? main.mapChips[mci + MAP_SIZE] : null;
        SetActive(main.mapChips[mci], up == null || !up.isGroundSea());
      }
    }
  }
}
