/*
 * Drives the game through the host returned by Game.Start, using text commands such as call,
 * frames, click, key and screen. The tests check battles, the staff list, map switching and the
 * water switch. Each test returns early when Game.Isolated(this) is true and starts from a new
 * save folder. Some tests call Game.Start again on the same folder to prove that the values were
 * saved.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using KanKikuchi.AudioManager;
using UnityEngine;
using Xunit;

namespace JinjaW.Tests {
  public class BattleAndMapTests {
    /// <summary>
    /// Reads CharacterManager afresh on each call, so spawns and removals from later frames show
    /// up.
    /// </summary>
    static Character[] Charas(int type) {
      return CharacterManager.characters.Values.Where(c => c.charaType == type).ToArray();
    }

    [Fact]
    public void NormalBattleDefeatRaisesShrineLevel() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      // With staff level 5, the enemy bar falls from 10/10 to 5/10 within 60 frames, and 50 more
      // frames end the battle.
      StaffManager.staffs[0].level = 5;
      host.Run("call StartBattleMode 0");
      Assert.Contains("enemyLifeBar: 10/10\n", host.Run("screen"));
      Assert.Single(Charas(Character.BEAST_OTHER_YASHA));
      Assert.All(Charas(Character.STAFF_TYPE), c => Assert.True(c.isStop));
      host.Run("frames 60");
      Assert.Contains("enemyLifeBar: 5/10\n", host.Run("screen"));
      host.Run("frames 50");
      // A normal win raises jinjaLv from 1 to 2, sets enemyLevel to 2 and leaves a single enemy on
      // the map.
      Assert.Equal(2, BaseInfoManager.jinjaLv);
      Assert.True(host.main.battleLevelUpPlate.activeSelf);
      Assert.Contains("levelPanel: 2\n", host.Run("screen"));
      Assert.Contains(Main.seKeys[Main.SE_INDEX_WIN_1], SEManager.Instance.played);
      Assert.Contains(Main.seKeys[Main.SE_INDEX_LEVELUP_1], SEManager.Instance.played);
      Assert.Equal(2, BattleManager.enemyLevel);
      Assert.Single(Charas(Character.BEAST_OTHER_YASHA));
      // Restarting on the same folder checks that the new shrine level was saved.
      Game.Start(dir);
      Assert.Equal(2, BaseInfoManager.jinjaLv);
    }

    [Fact]
    public void EventBattleWinSetsGeneLevel() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      StaffManager.staffs[0].level = 10;
      // Event 1 starts at level 2, and the win raises it to 3 and sets geneLevel to 3. jinjaLv
      // stays at 1, unlike after a normal win.
      FlagManager.SetEventLevel(1, 2);
      host.Run("call StartBattleMode 1");
      Assert.Contains("enemyLifeBar: 20/20\n", host.Run("screen"));
      host.Run("frames 110");
      Assert.Equal(3, FlagManager.GetEventLevel(1));
      Assert.Equal(3, BaseInfoManager.geneLevel);
      Assert.Equal(1, BaseInfoManager.jinjaLv);
      Game.Start(dir);
      Assert.Equal(3, BaseInfoManager.geneLevel);
      Assert.Equal(3, FlagManager.GetEventLevel(1));
      Assert.Equal(1, FlagManager.GetGeneEventNumber());
    }

    [Fact]
    public void SpeedButtonChoosesTheBattleSpeed() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      host.Run("call StartBattleMode 0");
      host.Run("click speedBtnText");
      Assert.True(host.main.configSpeedPlate.activeSelf);
      // configSpeedSubBtn3 selects speed 4 and closes the plate, and the next start on the same
      // folder shows x4 again.
      host.Run("click configSpeedSubBtn3");
      Assert.False(host.main.configSpeedPlate.activeSelf);
      Assert.Equal(4, host.main.gameSpeed);
      Assert.Equal("x4", host.main.speedBtnText.text);
      host = Game.Start(dir);
      host.Run("call StartBattleMode 0");
      Assert.Equal("x4", host.main.speedBtnText.text);
    }

    [Fact]
    public void TapOnStaffInBattleShowsOnlyInfo() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      host.Run("call StartBattleMode 0");
      host.Run("frames 5");
      Vector3 p = Charas(Character.STAFF_TYPE)[0].gamePos;
      // Tapping the staff's own tile selects it. In battle only the info button appears, and none
      // of the move, walk or level-up buttons do.
      Game.Tap(host, (int)p.x, (int)p.y, (int)p.z);
      host.Run("frames 5");
      Main m = host.main;
      Assert.Equal(Character.STAFF_TYPE, m.tapObjectInfo.chara.charaType);
      Assert.True(m.infoBtn.activeSelf);
      Assert.False(m.moveBtn.activeSelf || m.walkBtn.activeSelf || m.levelUpBtn.activeSelf);
      host.Run("click infoBtn");
      Assert.Equal(UiManager.STATE_OPEN, SmallWindow.state);
      Assert.Equal("職員 1", m.smallPlateText.GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void EndBattleReturnsStaffAndTime() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      Character staff = Charas(Character.STAFF_TYPE)[0];
      Vector3 home = staff.gamePos;
      double before = host.main.ssTime;
      var watch = Stopwatch.StartNew();
      host.Run("call StartBattleMode 0");
      host.Run("frames 100");
      host.Run("call EndBattleMode");
      host.Run("call StartNormalMode");
      // ssTime must lie between its value before the battle and that value plus the wall-clock
      // seconds that have passed, so the frames run in battle add no more time than really passed.
      Assert.InRange(host.main.ssTime, before, before + watch.Elapsed.TotalSeconds);
      Assert.Empty(Charas(Character.BEAST_OTHER_YASHA));
      // Ending the battle puts the staff back on its home tile, lets it walk again, and removes
      // the enemy and its life bar.
      Assert.Equal(home, staff.gamePos);
      Assert.False(staff.isStop);
      string screen = host.Run("screen");
      Assert.DoesNotContain("enemyLifeBar", screen);
      Assert.Contains("levelPanel: 1\n", screen);
    }

    [Fact]
    public void StaffListShowsLevelsAndEscapeReturns() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      Assert.False(host.main.staffListBlockPlate.activeSelf);
      host.Run("call StartStaffMode");
      Assert.True(host.main.staffListParts.activeSelf);
      Assert.Equal("Lv 1/15", GameObject.Find("staff_0").GetComponent<UnityEngine.UI.Text>().text);
      // An isLevelUp flag with an end time of now makes the level-up due, so two frames later the
      // text has moved from Lv 1/15 to Lv 2/15.
      StaffManager.staffs[0].isLevelUp = FlagManager.ON; // a level-up ends while the list is shown
      StaffManager.staffs[0].levelUpEnd = System.DateTime.UtcNow;
      host.Run("frames 2");
      Assert.Equal("Lv 2/15", GameObject.Find("staff_0").GetComponent<UnityEngine.UI.Text>().text);
      Assert.Null(GameObject.Find("staff_1"));
      host.Run("key Escape");
      host.Run("frames 2");
      Assert.Equal(Main.NORMAL_MODE, host.main.currentMode);
      Assert.False(host.main.staffListParts.activeSelf || host.main.staffListBlockPlate.activeSelf);
      // GameObject.Find gives null only when no live object has that name, so this confirms the
      // rows were destroyed and not just hidden.
      Assert.Null(GameObject.Find("staff_0"));
    }

    [Fact]
    public void MapSelectorSwitchesMapsAndKeepsThem() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      // Keeps map 1's file bytes to compare after switching away and back, proving the round trip
      // leaves the file unchanged.
      byte[] map1 = File.ReadAllBytes(Path.Combine(dir, "1.jm"));
      Game.Tap(host, 30, 23, 3);
      host.Run("call StartSelectMapMode mapSelector");
      Assert.Equal("no object: moveBtn\n", host.Run("click moveBtn"));
      Assert.True(host.main.mapSelector.activeSelf);
      host.Run("click map_number_2");
      Game.Loaded(host);
      Assert.False(host.main.mapSelector.activeSelf);
      Assert.Equal(2, BaseInfoManager.mapNumber);
      // Map 2 has no objects on any chip and a power of 0. Returning to map 1 restores its shrine,
      // its one staff and a power of 6.
      Assert.DoesNotContain(host.main.mapChips, c => c.mo != null);
      Assert.Contains("powerPanel: 0\n", host.Run("screen"));
      host.Run("call StartSelectMapMode mapSelector");
      host.Run("click map_number_1");
      Game.Loaded(host);
      Assert.Equal(1, BaseInfoManager.mapNumber);
      Assert.Equal(map1, File.ReadAllBytes(Path.Combine(dir, "1.jm")));
      Assert.Contains(host.main.mapChips, c => c.mo != null && c.mo.type == MapObject.TYPE_SHRINE && c.go != null);
      Assert.Single(Charas(Character.STAFF_TYPE));
      Assert.Contains("powerPanel: 6\n", host.Run("screen"));
      Game.Start(dir);
      Assert.Equal(1, BaseInfoManager.mapNumber);
    }

    [Fact]
    public void WaterSwitchStopsAndStartsTheWater() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      // The index is x + y*32 + z*1024, so for (20, 31, 2) it is 20 + 992 + 2048 = 3060, the same
      // tile checked with isWalkable below.
      int mci = 20 + 31 * 32 + 2 * 1024;
      Assert.True(WaterManager.waterReserves[mci] > 0);
      host.Run("call ChangeWaterState");
      Assert.Equal(WaterManager.STATE_OFF, WaterManager.state);
      Assert.Contains("waterBtnIcon: off\n", host.Run("screen"));
      // Turning the water off empties every reserve and leaves tile (20, 31, 2) walkable, and
      // turning it on refills that tile.
      Assert.All(WaterManager.waterReserves, r => Assert.Equal(0, r));
      Assert.True(RouteManager.isWalkable(20, 31, 2));
      host.Run("call ChangeWaterState");
      Assert.Equal(WaterManager.STATE_ON, WaterManager.state);
      Assert.Contains("waterBtnIcon: on\n", host.Run("screen"));
      Assert.True(WaterManager.waterReserves[mci] > 0);
    }
  }
}
