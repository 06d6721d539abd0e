/*
 * Start-up tests for the game host. They check that a fresh save directory gets map one and its
 * side files written and shown, and that a second start over the same directory reads back level,
 * coins and storage without rewriting those files. They also check that a corrupted base file
 * leaves the checksum at zero with no BGM played, and that older map-file layouts rebuilt from the
 * current one still load.
 */
using System.IO;
using System.Linq;
using KanKikuchi.AudioManager;
using Xunit;

namespace JinjaW.Tests {
  public class StartTests {
    /// <summary>
    /// Files a first start must create, and that a later start must leave byte-for-byte unchanged.
    /// </summary>
    static readonly string[] FIRST_FILES = { "1.jm", "pb_1.bytes", "stg_3.bytes", "stg_4.bytes" };

    [Fact]
    public void NewPlayerGetsMapOneWrittenAndShown() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      string screen = host.Run("screen");
      Assert.Contains("levelPanel: 1\n", screen);
      Assert.Contains("coinPanel: 100\n", screen);
      Assert.All(FIRST_FILES, f => Assert.True(File.Exists(Path.Combine(dir, f)), f));
      Assert.Contains(host.main.mapChips, c => c.mo != null && c.mo.type == MapObject.TYPE_SHRINE && c.go != null);
      Assert.Contains(host.main.mapChips, c => c.mo != null && c.mo.isBuilding() && c.go != null);
      Assert.Contains(host.main.mapChips, c => c.mo != null && c.mo.isTree() && c.go != null);
      Assert.Contains(host.main.mapChips, c => c.mo != null && c.isGround() && c.go != null);
    }

    [Fact]
    public void ReturningPlayerKeepsWhatWasSaved() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      BaseInfoManager.SetLevel(5);
      BaseInfoManager.SetCoin(1234);
      BaseInfoManager.CheckAndSaveSync();
      StorageManager.AddObject(StorageInfoManager.TYPE_BUILDING, 1, 7);
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_BUILDING);
      // Snapshot taken after the saves, so the byte comparison below detects any rewrite during
      // the second start.
      byte[][] saved = FIRST_FILES.Select(f => File.ReadAllBytes(Path.Combine(dir, f))).ToArray();

      var host = Game.Start(dir);
      string screen = host.Run("screen");
      Assert.Contains("levelPanel: 5\n", screen);
      Assert.Contains("coinPanel: 1234\n", screen);
      for (int i = 0; i < FIRST_FILES.Length; i++) {
        Assert.Equal(saved[i], File.ReadAllBytes(Path.Combine(dir, FIRST_FILES[i])));
      }
      // The in-memory storage count must equal the count read back from the file.
      Assert.Equal(StorageInfoManager.Get(StorageInfoManager.TYPE_BUILDING, 1).count, Game.StorageCount(dir, 3, 1));
    }

    [Fact]
    public void TamperedBaseInfoHoldsTheGameStill() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      BaseInfoManager.SetCoin(500);
      BaseInfoManager.CheckAndSaveSync();
      string path = Path.Combine(dir, "base.bytes");
      byte[] bytes = File.ReadAllBytes(path);
      // Flips one bit inside the saved base data so that its check fails on the next load.
      bytes[6] ^= 0x40;
      File.WriteAllBytes(path, bytes);

      Game.Start(dir, 100);
      Assert.Equal(0, BaseInfoManager.checksum);
      Assert.Empty(BGMManager.Instance.played);
    }
  
    [Fact]
    public void OlderMapFilesAreReadAsFixStorageReadsThem() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      string path = Path.Combine(dir, "1.jm");
      // The current file has a table of eight int32 array lengths at offset 12, with data starting
      // at 44 (12 + 8 * 4).
      byte[] v4 = File.ReadAllBytes(path);
      // Both layouts are cut from the v4 bytes held in memory, so overwriting 1.jm on the first
      // pass does not affect the second.
      foreach (int version in new[] { 3, 1 }) {
        // A version 1 file keeps only the first six arrays, so its table is bytes 12 to 35 and its
        // data is the sum of those six lengths taken from offset 44.
        int arrays = version == 1 ? 6 : 8;
        int dataLength = 0;
        for (int i = 0; i < arrays; i++) {
          dataLength += System.BitConverter.ToInt32(v4, 12 + 4 * i);
        }
        var file = new MemoryStream();
        file.Write(new byte[] { (byte)'J', (byte)'M', (byte)version, 0, 0, 4, 40, 0 }); // two int16: 1024, 40
        file.Write(v4, 12, 4 * arrays);
        file.Write(v4, 44, dataLength);
        File.WriteAllBytes(path, file.ToArray());
        var host = Game.Start(dir, 0);
        Assert.Equal(9, host.main.mapChips.Count(c => c.mo != null && c.mo.type == MapObject.TYPE_SHRINE && c.cz == 0));
        Assert.Equal(3, host.main.mapChips.Count(c => c.mo != null && c.mo.isBuilding() && c.cx + c.cy + c.cz == 0));
        // Power is expected to stay 0 for version 1 and to load as 6 for version 3.
        Assert.Equal(version == 1 ? 0 : 6, MapManager.power);
      }
    }
  }
}
