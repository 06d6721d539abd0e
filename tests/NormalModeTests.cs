/*
 * Plays normal mode through the host. Taps on buildings, trees and staff show their operation
 * parts, and drags and the wheel move and zoom the camera. Windows for absence, daily bonus, gene
 * level and the level ten message open from saved state. Restart starts a game, changes static
 * state, saves it and starts again on the same folder, so the second start reads the change. Saved
 * files such as worker.bytes and pb_1.bytes are read directly to check what a level-up wrote.
 */
using System;
using System.IO;
using System.Linq;
using KanKikuchi.AudioManager;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace JinjaW.Tests {
  public class NormalModeTests {
    static string Text(GameObject go) {
      return go.GetComponent<Text>().text;
    }

    /// <summary>
    /// Taps a world position rather than a chip. x and y become pixels from the camera offset times
    /// ppu, around the screen center at (400, 300), with y raised by half a unit.
    /// </summary>
    static void TapAt(JinjaWHost.Host host, Vector3 w) {
      int ppu = host.main.mainCamera.GetComponent<PixelPerfectCamera>().assetsPPU;
      Vector3 cam = host.main.mainCamera.transform.position;
      host.Run("tap " + Math.Round((w.x - cam.x) * ppu + 400) + " " + Math.Round((w.y + 0.5f - cam.y) * ppu + 300));
    }

    [Fact]
    public void TapsShowTheOperationParts() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      Main m = host.main;
      Game.Tap(host, 30, 23, 3); // 3_3 R coin, level 1 / 15
      Assert.True(m.infoBtn.activeSelf && m.moveBtn.activeSelf && m.levelUpBtn.activeSelf);
      Assert.Equal("1", Text(m.opLevelPanel));
      Assert.Equal("15", Text(m.maxPanel));
      Assert.Equal("80 コイン", Text(m.levelUpTypeIcon));
      Assert.Equal(Color.white, m.levelUpTypeIcon.GetComponent<Text>().color);
      Game.Tap(host, 26, 18, 3); // 3_2 N prayer, level 2, no prayer
      Assert.Equal("90 祈り", Text(m.levelUpTypeIcon));
      // Red marks a cost the player cannot pay now, here 90 prayer with none held. The 80 coin
      // cost above showed white.
      Assert.Equal(new Color(1, 0, 0), m.levelUpTypeIcon.GetComponent<Text>().color);
      Game.Tap(host, 24, 30, 3); // tree 4_2
      Assert.True(m.infoBtn.activeSelf && m.moveBtn.activeSelf);
      Assert.False(m.levelUpBtn.activeSelf || m.opLevelPanel.activeSelf);
      Assert.DoesNotContain("levelUpTypeIcon", host.Run("screen")); // hidden with its button
      Game.Tap(host, 23, 24, 1); // empty ground
      Assert.False(m.centerParts.activeSelf);
      Character staff = CharacterManager.characters.Values.First(c => c.charaType == Character.STAFF_TYPE);
      // Stopping the staff keeps it at the position TapAt reads.
      staff.isStop = true;
      TapAt(host, staff.go.transform.position);
      Assert.True(m.centerParts.activeSelf && m.opLevelPanel.activeSelf);
      Assert.Equal("" + StaffManager.staffs[staff.detailNo].level, Text(m.opLevelPanel));
    }

    [Fact]
    public void DragMovesTheCameraAndWheelZooms() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      Vector3 cam = host.main.mainCamera.transform.position;
      // Dragging from (400, 300) to (300, 200) must raise the camera's x and y.
      host.Run("drag 400 300 300 200");
      Assert.True(host.main.mainCamera.transform.position.x > cam.x && host.main.mainCamera.transform.position.y > cam.y);
      PixelPerfectCamera ppc = host.main.mainCamera.GetComponent<PixelPerfectCamera>();
      int ppu = ppc.assetsPPU;
      // wheel 1 lowers ppu over 30 frames, and wheel -1 brings it back to the same ppu.
      host.Run("wheel 1");
      host.Run("frames 30");
      Assert.True(ppc.assetsPPU < ppu);
      host.Run("wheel -1");
      host.Run("frames 30");
      Assert.Equal(ppu, ppc.assetsPPU);
    }

    [Fact]
    public void WorshipersWalkInAndBringCoinAndPrayer() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      // By 250 frames a visitor has come in. After 600 more, coin is past 100, prayer is above 0
      // and the coin panel shows the current coin.
      host.Run("frames 250");
      Assert.Contains(CharacterManager.characters.Values, c => c.charaType == Character.OTHER_TYPE);
      host.Run("frames 600");
      Assert.True(BaseInfoManager.coin > 100 && BaseInfoManager.prayer > 0);
      Assert.Contains("coinPanel: " + BaseInfoManager.coin + "\n", host.Run("screen"));
    }

    [Fact]
    public void ReleaseDuringAnInputWaitEndsTheDrag() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      // The button goes down, normal mode restarts, and the release comes during its input wait.
      // Moving the mouse afterward must not drag the camera.
      host.Run("mouse 400 300");
      host.Run("down");
      host.Run("call StartNormalMode");
      host.Run("up");
      Vector3 cam = host.main.mainCamera.transform.position;
      host.Run("frames 10");
      host.Run("mouse 300 200");
      host.Run("frames 10");
      Assert.Equal(cam, host.main.mainCamera.transform.position);
      host.Run("drag 400 300 100 0");
      cam = host.main.mainCamera.transform.position;
      host.Run("call StartNormalMode");
      host.Run("drag 400 300 390 290"); // pressed within the wait: the camera moves on from where it is
      Assert.True(Math.Abs(host.main.mainCamera.transform.position.y - cam.y) < 2);
    }

    /// <summary>
    /// The first host is dropped. change runs on its static state, CheckAndSaveSync writes it, and
    /// the second Start reads it back.
    /// </summary>
    static JinjaWHost.Host Restart(string dir, Action change) {
      Game.Start(dir);
      change();
      BaseInfoManager.CheckAndSaveSync();
      return Game.Start(dir);
    }

    [Fact]
    public void AnHourAwayOpensTheAbsenceWindow() {
      if (Game.Isolated(this)) {
        return;
      }
      // lastTime an hour back counts as 60 minutes away.
      var host = Restart(Game.NewSaveDir(), () => BaseInfoManager.lastTime = DateTime.UtcNow.AddHours(-1));
      Main m = host.main;
      Assert.True(m.absencePlate.activeSelf);
      Assert.Equal("300", m.absenceText1.text); // 60 minutes x addCoin 5
      Assert.Equal("120", m.absenceText2.text); // 60 minutes x addPrayer 2
      int coin = BaseInfoManager.coin, prayer = BaseInfoManager.prayer;
      host.Run("click absenceBtn1");
      Assert.False(m.absencePlate.activeSelf);
      Assert.Equal(coin + 300, BaseInfoManager.coin);
      Assert.Equal(prayer + 120, BaseInfoManager.prayer);
      // Setting lastTime back again reopens the window. A later 10 minutes away before taking it
      // adds 10 x 5 to the 300 shown, giving 350.
      BaseInfoManager.lastTime = DateTime.UtcNow.AddHours(-1);
      host.Run("frames 2");
      BaseInfoManager.lastTime = DateTime.UtcNow.AddMinutes(-10); // away again before taking it
      host.Run("frames 2");
      Assert.Equal("350", m.absenceText1.text);
    }

    [Fact]
    public void ShortAbsenceOpensNothingAndEscapeClosesAWindow() {
      if (Game.Isolated(this)) {
        return;
      }
      // Two minutes away is too short for the absence window.
      var host = Restart(Game.NewSaveDir(), () => BaseInfoManager.lastTime = DateTime.UtcNow.AddMinutes(-2));
      Assert.False(host.main.absencePlate.activeSelf);
      MessageWindow.Disp("x", "OK", MessageWindow.OnClickOkBtn);
      Assert.True(host.main.messagePlate.activeSelf);
      host.Run("key Escape");
      Assert.False(host.main.messagePlate.activeSelf);
    }

    [Fact]
    public void GeneLevelOpensTheGeneWindow() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      // geneLevel 3 opens the gene window on start. The drop kind comes from the level and the
      // event number, and taking it adds one to that kind's count in stg_3.bytes and resets
      // geneLevel to 0.
      var host = Restart(dir, () => BaseInfoManager.geneLevel = 3);
      Assert.True(host.main.genePlate.activeSelf);
      int kind = GeneManager.GetDropKind(3, FlagManager.GetGeneEventNumber());
      int count = Game.StorageCount(dir, 3, kind);
      host.Run("click geneBtn1");
      host.Run("frames 5");
      Assert.False(host.main.genePlate.activeSelf);
      Assert.Equal(0, BaseInfoManager.geneLevel);
      Assert.Equal(count + 1, Game.StorageCount(dir, 3, kind));
    }

    [Fact]
    public void LevelUpButtonStartsAWorkThatEndsInALevel() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      Game.Tap(host, 30, 23, 3); // 3_3 R coin, level 1: 80 coin
      int pbi = host.main.tapObjectInfo.mc.pbi;
      host.Run("click levelUpBtn");
      // 80 of the 100 starting coin are spent, and the only hammer is in use.
      Assert.Equal(20, BaseInfoManager.coin);
      Assert.Contains("hammerPanel: 0/1\n", host.Run("screen"));
      Game.Tap(host, 30, 23, 3);
      Assert.Equal("作業中", Text(host.main.levelUpTypeIcon));
      // worker.bytes holds the building index as int32 at byte 4 and the end time as UTC ticks at
      // byte 8, about two minutes ahead.
      string worker = Path.Combine(dir, "worker.bytes");
      byte[] work = File.ReadAllBytes(worker);
      Assert.Equal(pbi, BitConverter.ToInt32(work, 4));
      Assert.InRange(new DateTime(BitConverter.ToInt64(work, 8)) - DateTime.UtcNow, TimeSpan.FromSeconds(110), TimeSpan.FromSeconds(120));
      host = Restart(dir, () => BaseInfoManager.lastTime = DateTime.UtcNow.AddMinutes(-10)); // the absence window holds normal mode
      host.Run("call StartEditMode");
      host.Run("frames 10");
      // Escape closes the absence window. Delete mode then refuses the building under work with
      // message 263.
      host.Run("key Escape");
      host.Run("click editDeleteBtnIcon");
      Game.Tap(host, 30, 23, 2);
      Assert.Equal(TextManager.Get(263), host.main.messageText.text);
      BitConverter.GetBytes(DateTime.UtcNow.Ticks).CopyTo(work, 8); // its two minutes have passed
      File.WriteAllBytes(worker, work);
      BaseInfoManager.mapNumber = 2; // it ends while the player is on map 2
      BaseInfoManager.CheckAndSaveSync();
      // The hammer is back on map 2's start. The start on map 1 shows level 2 in memory and in
      // pb_1.bytes (16 bytes per building, level at offset 4), no further coin spent and an empty
      // worker.bytes.
      Assert.Contains("hammerPanel: 1/1\n", Game.Start(dir).Run("screen"));
      BaseInfoManager.mapNumber = 1;
      BaseInfoManager.CheckAndSaveSync();
      Game.Start(dir);
      Assert.Equal(2, PutBuildingManager.putBuildings[pbi].level);
      Assert.Equal(2, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(dir, "pb_1.bytes")), pbi * 16 + 4));
      Assert.Equal(20, BaseInfoManager.coin);
      Assert.Equal(0, new FileInfo(worker).Length);
    }

    [Fact]
    public void ShortLevelUpSpendsNothing() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      Game.Tap(host, 26, 18, 3); // 3_2 N prayer, level 2: 90 prayer, none held
      host.Run("click levelUpBtn");
      Assert.False(File.Exists(Path.Combine(dir, "worker.bytes")));
      Assert.Contains("hammerPanel: 1/1\n", host.Run("screen"));
      Game.Tap(host, 30, 23, 3); // 3_3: 80 coin, shown as enough
      // Coin cut below the 80 cost after the tap, so the click spends nothing and writes no work.
      BaseInfoManager.SetCoin(10);
      host.Run("click levelUpBtn");
      Assert.Equal(10, BaseInfoManager.coin);
      Game.Tap(host, 26, 18, 3);
      BaseInfoManager.SetPrayer(100); // worshipers bring it
      host.Run("frames 2");
      host.Run("click levelUpBtn");
      // 100 prayer covers the 90 cost, leaving 10.
      Assert.Equal(10, BaseInfoManager.prayer);
    }

    /// <summary>
    /// Finds the staff whose master staffType matches and removes every other staff so only it can
    /// be hit. It then stops and taps that staff and asserts the tap chose it.
    /// </summary>
    static Character TapStaff(JinjaWHost.Host host, int staffType) {
      Character[] staffs = CharacterManager.characters.Values.Where(c => c.charaType == Character.STAFF_TYPE).ToArray();
      Character staff = staffs.First(c => StaffManager.staffMasters[StaffManager.staffs[c.detailNo].staffNumber].staffType == staffType);
      foreach (Character c in staffs.Where(c => c != staff)) {
        CharacterManager.Remove(c);
      }
      staff.isStop = true;
      TapAt(host, staff.go.transform.position);
      Assert.Same(staff, host.main.tapObjectInfo.chara);
      return staff;
    }

    [Fact]
    public void SpecialStaffLevelUpPaysStone() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      // jinjaLv 10 and the flag read by GetReviewDone are saved before the start the test plays. A
      // type 1 staff then levels up only by paying a stone.
      BaseInfoManager.jinjaLv = 10;
      BaseInfoManager.CheckAndSaveSync();
      FlagManager.SetReviewDone(FlagManager.ON);
      FlagManager.CheckAndSaveSync();
      var host = Game.Start(dir);
      StaffInfo staff = StaffManager.staffs[TapStaff(host, 1).detailNo];
      host.Run("click levelUpBtn");
      Assert.Equal(FlagManager.OFF, staff.isLevelUp); // no stone
      FlagManager.SetStone(1);
      host.Run("click levelUpBtn");
      Assert.Equal(FlagManager.ON, staff.isLevelUp);
      // With one stone the level-up starts and ends about two minutes on. After a restart the
      // stone count is 0 and the saved staff still shows its level-up.
      Assert.InRange(staff.levelUpEnd - DateTime.UtcNow, TimeSpan.FromSeconds(110), TimeSpan.FromSeconds(120));
      Game.Start(dir);
      Assert.Equal(0, FlagManager.GetStone());
      Assert.Contains(StaffManager.staffs, s => s.staffNumber == staff.staffNumber && s.isLevelUp == FlagManager.ON);
    }

    [Fact]
    public void WalkButtonTakesTheStaffToTheSanpo() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      Character staff = TapStaff(host, 0);
      host.Run("click walkBtn");
      staff.isStop = false;
      Vector3 d = SanpoManager.mapPos - staff.gamePos;
      // Frames are capped at 50 per chip of distance plus four chips, and the loop stops once the
      // staff stands on the sanpo. For d = (3, 4), the cap is (3 + 4 + 4) * 50 = 550.
      for (int i = 0; i < (Math.Abs(d.x) + Math.Abs(d.y) + 4) * 50 && staff.gamePos != SanpoManager.mapPos; i++) {
        host.Frame();
      }
      Assert.Equal(SanpoManager.mapPos, staff.gamePos);
    }

    [Fact]
    public void InfoButtonOpensTheWindowOfItsKind() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      Game.Tap(host, 30, 23, 3);
      host.Run("click infoBtn");
      Assert.Contains("buildingPlate: 建物 3 Lv 1/15\n", host.Run("screen"));
      host.Run("key Escape");
      Assert.Equal(UiManager.STATE_OPENING, BuildingWindow.state);
      // The water source and a staff open the etc and staff windows from the same info button.
      Game.Tap(host, 19, 31, 2); // the water source
      host.Run("click infoBtn");
      Assert.Contains("etcPlate: その他 3\n", host.Run("screen"));
      host.Run("key Escape");
      TapStaff(host, 0);
      host.Run("click infoBtn");
      Assert.Contains("staffPlate: 職員 1 Lv 1/15\n", host.Run("screen"));
    }

    [Fact]
    public void DailyBonusIsGivenOnceADayAndBirdBgm() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      // lastDailyTime a day back shows the daily bonus button on start.
      var host = Restart(dir, () => BaseInfoManager.lastDailyTime = DateTime.UtcNow.AddDays(-1));
      Assert.True(host.main.dailyBonusBtnR.activeSelf);
      int coin = BaseInfoManager.coin;
      host.Run("call StartSelectMapMode mapSelector"); // normal mode, which hides the dot, waits
      host.Run("click dailyBonusBtnR");
      Assert.Equal("300", host.main.dailyText1.text); // an hour of addCoin 5 a minute
      // The second click on the bonus button and dailyBtn must not pay twice: coin rises by 300
      // only, and the bird bgm is the first played.
      host.Run("click dailyBtn");
      host.Run("click dailyBonusBtnR");
      host.Run("click dailyBtn");
      host.Run("key Escape");
      host.Run("frames 2");
      Assert.False(host.main.dailyBonusBtnR.activeSelf || host.main.dailyPlate.activeSelf);
      Assert.Equal(coin + 300, BaseInfoManager.coin);
      Assert.Equal(Main.bgmKeys[Main.BGM_INDEX_BIRD], BGMManager.Instance.played[0]);
      // A restart on the same day keeps the button hidden.
      Assert.False(Game.Start(dir).main.dailyBonusBtnR.activeSelf);
      host = Restart(dir, () => { // the same day of the month, a year on
        BaseInfoManager.lastDailyTime = DateTime.UtcNow.AddYears(-1);
        TimeManager.SetLastHooh(BaseInfoManager.lastDailyTime);
        TimeManager.SetLastEventTicket(BaseInfoManager.lastDailyTime);
        TimeManager.CheckAndSaveSync();
        FlagManager.SetHoohCount(HoohWindow.HOOH_MAX);
        FlagManager.SetEventTicketF(0);
        FlagManager.CheckAndSaveSync();
      });
      // With those times a year back, the hooh count at its max and ticket flag 0, both buttons
      // show and the ticket flag reads 1.
      Assert.True(host.main.dailyBonusBtnR.activeSelf && host.main.presentBoxBtnR.activeSelf);
      Assert.Equal(1, FlagManager.GetEventTicketF());
    }
  
    [Fact]
    public void TutorialStepsEndWithThePut() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      // A new save is at tutorial step 1 with its arrow shown. Choosing plate_3_1 moves to the put
      // step and hides the arrow.
      Assert.Equal(1, FlagManager.GetTutorialStep());
      Assert.True(host.main.tutorialArrow1.activeSelf);
      host.Run("call StartStorageMode");
      host.Run("click plate_3_1");
      host.Run("frames 5");
      Assert.Equal(TutorialManager.STEP_PUT, TutorialManager.tutorialStep);
      Assert.False(host.main.tutorialArrow1.activeSelf);
      Game.Tap(host, 20, 28, 2); // the tutorial's put goes to its own chip
      host.Run("frames 5");
      // The building lands at (23, 24, 2), index 23 + 768 + 2048 = 2839, not at the chip tapped,
      // and the saved step becomes done.
      Assert.True(host.main.mapChips[23 + 24 * 32 + 2 * 1024].mo.isBuilding());
      Assert.Equal(TutorialManager.STEP_DONE, FlagManager.GetTutorialStep());
    }

    [Fact]
    public void ReviewIsAskedOnceAtLevelTen() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      // Level 10 shows message 310. Clicking its first button closes the window and sets the flag
      // read by GetReviewDone to ON.
      BaseInfoManager.SetLevel(10);
      host.Run("frames 2");
      Assert.Equal(TextManager.Get(310), host.main.messageText.text);
      host.Run("click messageBtn1");
      host.Run("frames 2");
      Assert.Equal(UiManager.STATE_OPENING, MessageWindow.state);
      Assert.Equal(FlagManager.ON, FlagManager.GetReviewDone());
    }
  }
}
