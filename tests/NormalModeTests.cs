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
      Assert.Equal(new Color(1, 0, 0), m.levelUpTypeIcon.GetComponent<Text>().color);
      Game.Tap(host, 24, 30, 3); // tree 4_2
      Assert.True(m.infoBtn.activeSelf && m.moveBtn.activeSelf);
      Assert.False(m.levelUpBtn.activeSelf || m.opLevelPanel.activeSelf);
      Game.Tap(host, 23, 24, 1); // empty ground
      Assert.False(m.centerParts.activeSelf);
      Character staff = CharacterManager.characters.Values.First(c => c.charaType == Character.STAFF_TYPE);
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
      host.Run("drag 400 300 300 200");
      Assert.True(host.main.mainCamera.transform.position.x > cam.x && host.main.mainCamera.transform.position.y > cam.y);
      PixelPerfectCamera ppc = host.main.mainCamera.GetComponent<PixelPerfectCamera>();
      int ppu = ppc.assetsPPU;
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
      host.Run("frames 250");
      Assert.Contains(CharacterManager.characters.Values, c => c.charaType == Character.OTHER_TYPE);
      host.Run("frames 600");
      Assert.True(BaseInfoManager.coin > 100 && BaseInfoManager.prayer > 0);
      Assert.Contains("coinPanel: " + BaseInfoManager.coin + "\n", host.Run("screen"));
    }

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
    }

    [Fact]
    public void ShortAbsenceOpensNothingAndEscapeClosesAWindow() {
      if (Game.Isolated(this)) {
        return;
      }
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
    public void AnEndedWorkRaisesItsBuilding() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(dir, "worker.bytes")))) {
        bw.Write(1);
        bw.Write(3);
        bw.Write(DateTime.UtcNow.AddSeconds(-1).Ticks);
        bw.Write(1);
        bw.Write(2);
        bw.Write(DateTime.UtcNow.AddHours(1).Ticks);
      }
      var host = Game.Start(dir);
      Assert.Equal(2, PutBuildingManager.putBuildings[3].level);
      Assert.Equal(16, new FileInfo(Path.Combine(dir, "worker.bytes")).Length);
      Game.Tap(host, 26, 18, 3); // 3_2, still under way
      Assert.Equal("作業中", Text(host.main.levelUpTypeIcon));
      Assert.Equal(2, PutBuildingManager.putBuildings[2].level);
      Assert.Equal(2, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(dir, "pb_1.bytes")), 3 * 16 + 4));
    }

    [Fact]
    public void DailyBonusMarkAndBirdBgm() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Restart(Game.NewSaveDir(), () => BaseInfoManager.lastDailyTime = DateTime.UtcNow.AddDays(-1));
      Assert.True(host.main.dailyBonusBtnR.activeSelf);
      BaseInfoManager.lastDailyTime = DateTime.UtcNow;
      host.Run("frames 2");
      Assert.False(host.main.dailyBonusBtnR.activeSelf);
      Assert.Equal(Main.bgmKeys[Main.BGM_INDEX_BIRD], BGMManager.Instance.played[0]);
    }
  
    [Fact]
    public void TutorialStepsEndWithThePut() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      Assert.Equal(1, FlagManager.GetTutorialStep());
      Assert.True(host.main.tutorialArrow1.activeSelf);
      host.Run("call StartStorageMode");
      host.Run("click plate_3_1");
      host.Run("frames 5");
      Assert.Equal(TutorialManager.STEP_PUT, TutorialManager.tutorialStep);
      Assert.False(host.main.tutorialArrow1.activeSelf);
      Game.Tap(host, 20, 28, 2); // the tutorial's put goes to its own chip
      host.Run("frames 5");
      Assert.True(host.main.mapChips[23 + 24 * 32 + 2 * 1024].mo.isBuilding());
      Assert.Equal(TutorialManager.STEP_DONE, FlagManager.GetTutorialStep());
    }

    [Fact]
    public void ReviewIsAskedOnceAtLevelTen() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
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
