/*
 * Drives edit and storage modes through the host's command strings and screen taps, then checks
 * map chips, put counts, red rects, routes and the saved storage files. Each test first calls
 * Game.Isolated, so its body runs once in a fresh load context with new static state, and most
 * tests use a new save folder. Edit starts a game in edit mode, or in storage mode with a plate
 * chosen. Chip reads the chip array in layers of 32 by 32, and RedRects counts active red sprites.
 * Game.Start is called again partway through some tests to read back what the earlier run saved.
 */
using System.Linq;
using JinjaWHost;
using UnityEngine;
using Xunit;

namespace JinjaW.Tests {
  public class EditModeTests {
    /// <summary>
    /// Starts a game in dir and enters edit mode when plate is null, otherwise storage mode with
    /// that plate clicked. Before the click it checks that the plate's text equals the stored count
    /// of type 3 and the number at plate[8]. For "plate_3_1", the ninth character '1' minus '0'
    /// gives number 1, so only one-digit numbers fit. tutorialDone sets the static tutorial step
    /// before the mode starts, and ten frames let the mode settle.
    /// </summary>
    static Host Edit(string dir, string plate, bool tutorialDone = false) {
      var host = Game.Start(dir);
      if (tutorialDone) {
        TutorialManager.tutorialStep = TutorialManager.STEP_DONE;
      }
      host.Run(plate == null ? "call StartEditMode" : "call StartStorageMode");
      if (plate != null) {
        Assert.Equal("" + StorageInfoManager.Get(3, plate[8] - '0').count, GameObject.Find(plate).GetComponent<UnityEngine.UI.Text>().text);
        host.Run("click " + plate);
      }
      host.Run("frames 10");
      return host;
    }

    /// <summary>
    /// The index is x + y*32 + z*1024. For example, (23, 24, 2) gives 23 + 768 + 2048 = 2839.
    /// </summary>
    static MapChip Chip(Host host, int x, int y, int z) {
      return host.main.mapChips[x + y * 32 + z * 1024];
    }

    /// <summary>
    /// Counts active objects whose SpriteRenderer color is exactly red. An object without a
    /// renderer yields null, and the comparison with true drops it.
    /// </summary>
    static int RedRects() {
      return GameObject.all.Count(g => g.activeSelf && g.GetComponent<SpriteRenderer>()?.color.Equals(Color.red) == true);
    }

    [Fact]
    public void PlateChosenThenTapPutsTheBuilding() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      // plate_3_1 chooses type 3 number 1. One tap puts the building, the saved count falls to 1
      // and the N grade put count rises by one.
      var host = Edit(dir, "plate_3_1");
      Assert.Equal(Main.EDIT_MODE, host.main.currentMode);
      Assert.False(host.main.storageParts.activeSelf);
      // Read before the tap so the check below is relative to the count the save starts with.
      int put = PutCount.counts[Grade.GR_N];
      Game.Tap(host, 23, 24, 2);
      Assert.Equal(1, Chip(host, 23, 24, 2).mo?.number ?? 0);
      Assert.Equal(1, Game.StorageCount(dir, 3, 1));
      Assert.Equal(put + 1, PutCount.counts[Grade.GR_N]);
      // Reaching map 2 goes through normal and map select modes. Loaded then waits for the map
      // read on other threads before edit mode starts again.
      host.Run("call StartNormalMode");
      host.Run("call StartSelectMapMode mapSelector");
      host.Run("click map_number_2");
      Game.Loaded(host);
      host.Run("call StartEditMode");
      host.Run("frames 10");
      Game.Tap(host, 23, 24, 2); // map 2 holds nothing to move
      // No chip on map 2 holds an object after the tap, so the tap picked nothing up to put down.
      Assert.DoesNotContain(host.main.mapChips, c => c.mo != null);
    }

    [Fact]
    public void TapWhereItDoesNotFitShowsRedRectsAndTheNewOneMoves() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      // plate_3_3 with the tutorial done. The tap at (25, 19) does not fit, so it shows four red
      // rects and leaves the saved count at 1.
      var host = Edit(dir, "plate_3_3", true);
      Game.Tap(host, 25, 19, 2);
      Assert.Equal(4, RedRects());
      Assert.Equal(1, Game.StorageCount(dir, 3, 3));
      // This tap fits, clears the red rects, and the object is found at the chip one further in x,
      // y and z, (24, 27, 3).
      Game.Tap(host, 23, 26, 2);
      Assert.Equal(0, RedRects());
      Assert.Equal(3, Chip(host, 24, 27, 3).mo?.number ?? 0);
      // A tap on the next chip moves the building just put rather than putting another. (23, 26)
      // empties, the object shows at (25, 27, 3), and the saved count is 0.
      Game.Tap(host, 24, 26, 2);
      Assert.Null(Chip(host, 23, 26, 2).mo);
      Assert.Equal(3, Chip(host, 25, 27, 3).mo?.number ?? 0);
      Assert.Equal(0, Game.StorageCount(dir, 3, 3));
      // A tap that does not fit once the count is 0. Leaving and entering edit mode must leave no
      // red rect behind.
      Game.Tap(host, 25, 19, 2);
      host.Run("call StartNormalMode");
      host.Run("call StartEditMode");
      Assert.Equal(0, RedRects());
    }

    [Fact]
    public void PutLimitReachedShowsItsGradeMessage() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, "plate_3_1", true);
      // Setting the N count to its max makes the next put fail with message 0. The chip stays
      // empty and storage keeps its 2.
      PutCount.counts[Grade.GR_N] = PutCount.maxNum[Grade.GR_N];
      Game.Tap(host, 23, 26, 2);
      Assert.Equal(TextManager.Get(0), host.main.messageText.text);
      Assert.True(host.main.messagePlate.activeSelf);
      Assert.Null(Chip(host, 23, 26, 2).mo);
      Assert.Equal(2, Game.StorageCount(dir, 3, 1));
    }

    [Fact]
    public void UpArrowRaisesBaseZ() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Edit(Game.NewSaveDir(), null);
      // Edit mode starts with baseZ at 2, and each arrow key moves it by one.
      host.Run("key UpArrow");
      Assert.Equal(3, host.main.baseZ);
      host.Run("key DownArrow");
      Assert.Equal(2, host.main.baseZ);
    }

    [Fact]
    public void DeletedBuildingGoesBackWithItsLevel() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, null);
      // One click on the icon switches to delete mode, whose label the next line checks.
      host.Run("click editDeleteBtnIcon");
      Assert.Equal("消す", host.main.editDeleteBtnIcon.GetComponent<UnityEngine.UI.Text>().text);
      int put = PutCount.counts[Grade.GR_N];
      // Deleting the building at (25, 19, 2) sends it back to storage, raising the saved count to
      // 3, and lowers the N put count by one.
      Game.Tap(host, 25, 19, 2);
      Assert.Null(Chip(host, 25, 19, 2).mo);
      Assert.Equal(3, Game.StorageCount(dir, 3, 1));
      Assert.Equal(put - 1, PutCount.counts[Grade.GR_N]);
      // A new start on the same folder checks what storage kept. The plate puts at level 3, the
      // building put from it has level 3, and the stackIndex returns to 0.
      host = Game.Start(dir);
      host.Run("call StartStorageMode");
      host.Run("click plate_3_1");
      host.Run("frames 10");
      Assert.Equal(3, host.main.putLevel);
      Game.Tap(host, 23, 24, 2);
      Assert.Equal(3, PutBuildingManager.putBuildings[Chip(host, 23, 24, 2).pbi].level);
      Assert.Equal(0, StorageInfoManager.Get(3, 1).stackIndex);
    }

    [Fact]
    public void BuildingWithAWorkerIsNotDeleted() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Edit(Game.NewSaveDir(), null);
      host.Run("click editDeleteBtnIcon");
      // A worker set on put building 1 makes the delete tap show message 263 and leaves object
      // number 1 on the chip.
      PutBuildingManager.putBuildings[1].workerIndex = 1;
      Game.Tap(host, 25, 19, 2);
      Assert.Equal(TextManager.Get(263), host.main.messageText.text);
      Assert.Equal(1, Chip(host, 25, 19, 2).mo?.number ?? 0);
    }

    /// <summary>
    /// Opens storage, picks a tab, clicks a plate and taps one chip on layer 2. It also checks that
    /// plate_6_2 is not shown under the tab picked.
    /// </summary>
    static void Write(Host host, string tab, string plate, int x, int y) {
      host.Run("call StartStorageMode");
      host.Run("click " + tab);
      Assert.Null(GameObject.Find("plate_6_2"));
      host.Run("click " + plate);
      host.Run("frames 10");
      Game.Tap(host, x, y, 2);
    }

    [Fact]
    public void WriteModePutsEachKindChosenFromItsPlate() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, null, true);
      // Tab 4 plates put a beast, a water source, the enter, the sanpo, an objTypes 9 object and a
      // suijinkyo. Tab 0's plate_1_1 puts ground.
      Write(host, "storageTab4", "plate_6_1", 19, 27);
      Write(host, "storageTab4", "plate_5_3", 20, 27);
      Write(host, "storageTab4", "plate_5_1", 19, 28);
      Write(host, "storageTab4", "plate_5_2", 19, 29);
      Write(host, "storageTab4", "plate_9_1", 24, 26);
      Write(host, "storageTab4", "plate_8_1", 27, 22);
      Write(host, "storageTab0", "plate_1_1", 23, 24);
      // A new start on the folder reads all seven puts back. The suijinkyo tapped at (27, 22) is
      // found at (28, 23, 3).
      host = Game.Start(dir);
      Assert.Single(CharacterManager.characters.Values, c => c.charaType == Character.BEAST_TYPE);
      Assert.True(Chip(host, 20, 27, 2).mo.isWaterSrc());
      Assert.Equal(new Vector3(19, 28, 2), EnterManager.mapPos);
      Assert.Equal(new Vector3(19, 29, 2), SanpoManager.mapPos);
      Assert.Equal(2, MapManager.objTypes[9]);
      Assert.True(Chip(host, 28, 23, 3).mo.isSuijinkyo());
      Assert.True(Chip(host, 23, 24, 2).isGround());
      Character beast = CharacterManager.characters.Values.Single(c => c.charaType == Character.BEAST_TYPE);
      // A fixed seed repeats the same 1000 frames on every run, and in none of them may the beast
      // stand on the enter's chip.
      UnityEngine.Random.InitState(1);
      for (int i = 0; i < 1000; i++) {
        host.Frame();
        Assert.NotEqual(EnterManager.mapPos, beast.gamePos); // the map keeps one thing a chip
      }
    }

    [Fact]
    public void NothingIsPutOnTheEntersChip() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, "plate_3_1", true);
      // (29, 29, 2) is the enter's chip, so the put fails with one red rect and storage keeps its
      // 2.
      Game.Tap(host, 29, 29, 2);
      Assert.Equal(1, RedRects());
      Assert.Null(Chip(host, 29, 29, 2).mo);
      Assert.Equal(2, Game.StorageCount(dir, 3, 1));
    }

    [Fact]
    public void DeleteModeRemovesEachKindByItsManager() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, null);
      // A beast and a suijinkyo are set first so every kind the loop deletes is present.
      CharacterManager.Set(19, 27, 2, 1, 0, host.main);
      SuijinkyoManager.Set(27, 22, 2, 1, 0, host.main);
      host.Run("click editDeleteBtnIcon");
      // In order, the six chips hold the beast, the suijinkyo, the water source, the enter, the
      // sanpo and the shrine.
      foreach (var p in new[] { (19, 27), (27, 22), (19, 31), (29, 29), (29, 20), (20, 20) }) {
        Game.Tap(host, p.Item1, p.Item2, 2);
      }
      CharacterManager.Remove(CharacterManager.characters[0]); // a delete tap on the staff
      host.Run("call StartNormalMode");
      // The staff removed by hand is back once normal mode starts.
      Assert.Contains(CharacterManager.characters.Values, c => c.charaType == Character.STAFF_TYPE);
      host = Game.Start(dir);
      Assert.DoesNotContain(CharacterManager.characters.Values, c => c.charaType == Character.BEAST_TYPE);
      Assert.DoesNotContain(host.main.mapChips, c => c.mo != null && c.mo.type > 4);
      Assert.Equal(0, MapManager.objTypes[0] + MapManager.objTypes[9] + MapManager.objTypes[10]);
      Assert.Equal(-1, WaterManager.GetWaterSrcIndex(19, 31, 2));
    }

    [Fact]
    public void PointModeSetsTheRouteFromTheChip() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Edit(Game.NewSaveDir(), null);
      // Each click on the icon steps the mode: one click gives delete mode, two give slide mode,
      // three give point mode.
      for (int i = 0; i < 3; i++) {
        host.Run("click editDeleteBtnIcon");
      }
      // Setting the point at (23, 24, 2) makes that chip its own next position, and the chip to
      // its left gets direction 0 toward it.
      Game.Tap(host, 23, 24, 2);
      Assert.Equal(new Vector3(23, 24, 2), RouteManager.GetNextPos(RouteManager.TYPE_ENTER_TO_MAIN, 23, 24, 2));
      Assert.Equal(0, RouteManager.GetDirection(RouteManager.TYPE_ENTER_TO_MAIN, 22, 24, 2));
      Game.Tap(host, 20, 32, 2); // off the map's edge
      // After the tap off the edge, (20, 0, 3) still has direction -1.
      Assert.Equal(-1, RouteManager.GetDirection(RouteManager.TYPE_ENTER_TO_MAIN, 20, 0, 3));
    }

    [Fact]
    public void SlideModeMovesTheMapAndWhatStandsOnIt() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Edit(dir, null);
      host.Run("click editDeleteBtnIcon");
      host.Run("click editDeleteBtnIcon");
      Vector3 staff = CharacterManager.characters[0].gamePos;
      CharacterManager.Set(25, 5, 2, 1, 0, host.main); // a beast in the air at the edge the map slides to
      // In slide mode the drag moves the whole map. d is how far the enter moved, and both its x
      // and y must have changed.
      host.Run("drag 400 300 400 -300");
      Vector3 d = EnterManager.mapPos - new Vector3(29, 29, 2);
      Assert.NotEqual(0, d.x * d.y);
      // The staff moves by the same d. After a restart, the enter, the sanpo, the beast, the
      // shrine, the water source and the building are all found shifted by d.
      Assert.Equal(staff + d, CharacterManager.characters[0].gamePos);
      host = Game.Start(dir);
      Assert.Equal(29 + d.x, EnterManager.mapPos.x);
      Assert.Equal(new Vector3(29, 20, 2) + d, SanpoManager.mapPos);
      Assert.Equal(new Vector3(25, 5, 2) + d, CharacterManager.characters.Values.Single(c => c.charaType == Character.BEAST_TYPE).gamePos);
      Assert.True(ShrineManager.isShrine(Chip(host, 20 + (int)d.x, 20 + (int)d.y, 2).mo));
      Assert.True(Chip(host, 19 + (int)d.x, 31 + (int)d.y, 2).mo.isWaterSrc());
      Assert.True(Chip(host, 25 + (int)d.x, 19 + (int)d.y, 2).mo.isBuilding());
      // The building's saved chip index must equal its new chip. For example, with d = (1, -1)
      // that is 26 + 18*32 + 2048 = 2650.
      int mci = 25 + (int)d.x + (19 + (int)d.y) * 32 + 2 * 1024;
      Assert.Equal(mci, PutBuildingManager.putBuildings[host.main.mapChips[mci].pbi].mci); // pb_1.bytes holds where it stands
    }

    [Fact]
    public void MoveButtonMovesTheObjectWithoutDoublingIt() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      Game.Tap(host, 24, 30, 3); // tree 4_2
      // Move in normal mode switches to edit mode holding the tapped tree. The next tap puts the
      // tree down, and after a restart its old chip is empty.
      host.Run("click moveBtn");
      host.Run("frames 10");
      Assert.Equal(Main.EDIT_MODE, host.main.currentMode);
      Game.Tap(host, 23, 26, 2);
      host.Run("call StartNormalMode");
      host.Run("frames 10");
      Game.Tap(host, 19, 31, 2); // the water source
      // The water source moves the same way and leaves no water source index at (19, 31, 2).
      host.Run("click moveBtn");
      host.Run("frames 10");
      Game.Tap(host, 20, 27, 2);
      host = Game.Start(dir);
      Assert.Null(Chip(host, 24, 30, 2).mo);
      Assert.True(Chip(host, 23, 26, 2).mo.isTree());
      Assert.Null(Chip(host, 19, 31, 2).mo);
      Assert.Equal(-1, WaterManager.GetWaterSrcIndex(19, 31, 2));
      Assert.True(Chip(host, 20, 27, 2).mo.isWaterSrc());
    }

    [Fact]
    public void EscapeInTheStorageGoesBackToNormalMode() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      host.Run("call StartStorageMode");
      Assert.True(host.main.storageParts.activeSelf);
      // Escape in storage mode returns to normal mode and hides the storage parts.
      host.Run("key Escape");
      Assert.Equal(Main.NORMAL_MODE, host.main.currentMode);
      Assert.False(host.main.storageParts.activeSelf);
    }
  }
}
