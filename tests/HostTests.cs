/*
 * Tests the host's own commands: frames advancing game time, screen output, unknown commands,
 * clicks on hidden objects, and quit saving changes.
 */
using Xunit;

namespace JinjaW.Tests {
  public class HostTests {
    [Fact]
    public void HostRunsFramesAndShowsTheScreen() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(frames: 0);
      float time = UnityEngine.Time.time;
      Assert.Equal("", host.Run("frames 10"));
      Assert.Contains("levelPanel: ", host.Run("screen"));
      // Ten frames add 0.2 seconds to Time.time, so each frame is 0.02 seconds.
      Assert.Equal(time + 0.2f, UnityEngine.Time.time, 3);
      Assert.StartsWith("unknown command", host.Run("jump"));
      Assert.Equal("no object: map_number_2\n", host.Run("click map_number_2")); // hidden in its map selector
      Assert.Equal("no object: levelUpBtn\n", host.Run("click levelUpBtn")); // nothing tapped: the center parts are hidden
      Assert.Equal("no object: geneBtn1\n", host.Run("click geneBtn1")); // in its hidden window
    }

    [Fact]
    public void ScreenShowsAStoragePlatesCount() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      host.Run("call StartStorageMode");
      Assert.Contains("plate_3_1: 2\n", host.Run("screen"));
    }

    [Fact]
    public void QuitSavesWhatChanged() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      BaseInfoManager.coin = 777;
      host.Run("quit");
      // quit writes the changed coin to the folder, and a new Start on that folder shows it on the
      // screen.
      Assert.Contains("coinPanel: 777\n", Game.Start(dir).Run("screen"));
    }
  }
}
