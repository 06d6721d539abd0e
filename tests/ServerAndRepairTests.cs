/*
 * Integration tests that run the game host against a local Python stub server and check the clock
 * check, storage repair, sample storage, map-art reload and upload, and audio pausing around
 * rewarded ads. Serve launches the stub and publishes its URL through environment variables, so it
 * must run before Game.Start reads them. Each server test kills the process in a finally block.
 * Focus steps frames until the clock-check log line appears. Png and Chunk build a small, fully
 * zeroed RGBA PNG by hand, so the stub has art of a known size to serve.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using KanKikuchi.AudioManager;
using UnityEngine;
using Xunit;

namespace JinjaW.Tests {
  public class ServerAndRepairTests {
    const string KEY = "3_1_0_0_0_0_0";

    /// <summary>Starts stubs/server.py on 127.0.0.1 and points the game's settings at it (before Game.Start).</summary>
    static Process Serve(string img, int offset = 0) {
      string root = AppContext.BaseDirectory;
      // Walks up from the test binary folder until it reaches the folder that holds
      // stubs/server.py, which also becomes the stub's working directory.
      while (!File.Exists(Path.Combine(root, "stubs", "server.py"))) {
        root = Path.GetDirectoryName(root);
      }
      var p = Process.Start(new ProcessStartInfo("python3", $"stubs/server.py --port 0 --img {img} --offset {offset}") { WorkingDirectory = root, RedirectStandardOutput = true });
      // The stub's first stdout line is split on spaces and its third word is taken as the base
      // URL; reading it also blocks until the stub has printed it.
      string url = p.StandardOutput.ReadLine().Split(' ')[2];
      Environment.SetEnvironmentVariable("JINJAW_HOST", url);
      Environment.SetEnvironmentVariable("JINJAW_CN_TIME_URL", url + "/make_utcdate.php");
      return p;
    }

    /// <summary>Focus, then frames until the clock check has answered.</summary>
    static void Focus(JinjaWHost.Host host) {
      bool done = false;
      // The handler only ever sets done, so later unrelated log messages cannot clear it; the
      // prefix is matched exactly as the game logs it.
      Application.logMessageReceived += (m, s, t) => done |= m.StartsWith("許容秒数");
      host.Run("focus");
      // Gives up after 2000 frames, and the assertion below then fails instead of the loop
      // hanging.
      for (int i = 0; i < 2000 && !done; i++) {
        host.Frame();
      }
      Assert.True(done);
      host.Frames(2);
    }

    static void Png(string file, int w, int h) {
      var z = new MemoryStream();
      using (var d = new ZLibStream(z, CompressionLevel.Fastest, true)) {
        // Each of the h rows is a zero filter byte plus four zero bytes per pixel, so the image is
        // transparent black. A 16x24 image deflates 24 * 65 = 1560 bytes.
        d.Write(new byte[h * (w * 4 + 1)]);
      }
      var png = new MemoryStream();
      // The fixed eight-byte PNG file signature.
      png.Write(new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10 });
      // Width and height each fill a single byte, so w and h must be under 256. The trailing bytes
      // set bit depth 8, colour type 6 (RGBA), and default compression, filter and interlace.
      Chunk(png, "IHDR", new byte[] { 0, 0, 0, (byte)w, 0, 0, 0, (byte)h, 8, 6, 0, 0, 0 });
      Chunk(png, "IDAT", z.ToArray());
      Chunk(png, "IEND", new byte[0]);
      File.WriteAllBytes(file, png.ToArray());
    }

    static void Chunk(Stream s, string type, byte[] data) {
      byte[] td = new byte[4 + data.Length];
      System.Text.Encoding.ASCII.GetBytes(type).CopyTo(td, 0);
      data.CopyTo(td, 4);
      // Bitwise CRC-32 with the reflected polynomial PNG uses, taken over the chunk type and data
      // but not the length.
      uint crc = 0xffffffff;
      foreach (byte b in td) {
        crc ^= b;
        for (int k = 0; k < 8; k++) {
          crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
        }
      }
      // Only the low 16 bits of the big-endian length are written, so data must be shorter than
      // 65536 bytes.
      s.Write(new byte[] { 0, 0, (byte)(data.Length >> 8), (byte)data.Length });
      s.Write(td);
      crc = ~crc;
      s.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
    }

    [Fact]
    public void FocusWithServerClockInStepGoesOn() {
      // Each test returns at once when Game.Isolated reports true.
      if (Game.Isolated(this)) {
        return;
      }
      using var server = Serve(Game.NewSaveDir());
      try {
        var host = Game.Start();
        Focus(host);
        Assert.False(ExceptionHandler.isError);
        Assert.False(host.main.errorPlate.activeSelf);
      } finally {
        server.Kill();
      }
    }

    [Fact]
    public void FocusWithClockAnHourOffShowsErrorAndStandsStill() {
      if (Game.Isolated(this)) {
        return;
      }
      // The stub's clock is set 3600 seconds off, so the clock check should fail.
      using var server = Serve(Game.NewSaveDir(), 3600);
      try {
        var host = Game.Start();
        Focus(host);
        Assert.True(ExceptionHandler.isError);
        Assert.True(host.main.errorPlate.activeSelf);
        Assert.Equal(TextManager.Get(289), host.main.errorText.text);
        // The mouse move and frames are sent after the error, and the assert below expects msPos.x
        // not to take the value 123.
        host.Run("mouse 123 45");
        host.Run("frames 5");
        Assert.NotEqual(123, InputManager.msPos.x);
      } finally {
        server.Kill();
      }
    }

    [Fact]
    public void FixStorageSetsCountsToTotalsLessWhatMapOneHolds() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      Game.Start(dir);
      StorageManager.AddObject(StorageInfoManager.TYPE_BUILDING, 1, 3);
      StorageManager.AddObject(StorageInfoManager.TYPE_TREE, 2, -1);
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_BUILDING);
      StorageInfoManager.SaveToLocalSync(StorageInfoManager.TYPE_TREE);

      var host = Game.Start(dir);
      host.Run("call FixStorage");
      Assert.Equal(2, Game.StorageCount(dir, 3, 1)); // total 3, 1 on map 1
      Assert.Equal(1, Game.StorageCount(dir, 4, 2)); // total 2, 1 on map 1
      Assert.Equal(2, Game.StorageCount(dir, 4, 1)); // total 4, 2 on map 1
      // A copy of map 1 saved as map 3 doubles what the maps hold, so FixStorage subtracts one
      // more building.
      File.Copy(Path.Combine(dir, "1.jm"), Path.Combine(dir, "3.jm"));
      host.Run("call FixStorage");
      Assert.Equal(1, Game.StorageCount(dir, 3, 1)); // 1 on map 1, 1 on map 3
    }

    [Fact]
    public void MakeStorageInfoSampleAddsOneOfEachBuildingAndTree() {
      if (Game.Isolated(this)) {
        return;
      }
      string dir = Game.NewSaveDir();
      var host = Game.Start(dir);
      host.Run("call MakeStorageInfoSample");
      // Lets the queued saves finish before the counts are read from disk.
      host.Run("frames 50");
      Assert.Equal(new[] { 3, 1, 2 }, new[] { Game.StorageCount(dir, 3, 1), Game.StorageCount(dir, 3, 6), Game.StorageCount(dir, 4, 3) });
      Assert.Equal(4, StorageInfoManager.Get(StorageInfoManager.TYPE_BUILDING, 1).total);
    }

    [Fact]
    public void ReloadBringsServerPngAndUploadOpensInputPage() {
      if (Game.Isolated(this)) {
        return;
      }
      string img = Game.NewSaveDir();
      // A 16x24 PNG named by KEY, which the stub serves from this folder.
      Png(Path.Combine(img, KEY + ".png"), 16, 24);
      using var server = Serve(img);
      try {
        var host = Game.Start();
        string url = null;
        // Keeps the most recent OpenURL log line and leaves url unchanged for any other message.
        Application.logMessageReceived += (m, s, t) => url = m.StartsWith("OpenURL: ") ? m : url;
        host.Run("click reload_" + KEY);
        // Polls until the reloaded sprite is 16 wide, capped at 2000 frames, so the size assertion
        // reports a timeout instead of hanging.
        for (int i = 0; i < 2000 && host.main.mapSprites[KEY].rect.width != 16; i++) {
          host.Frame();
        }
        Assert.Equal(new Vector2(16, 24), new Vector2(host.main.mapSprites[KEY].rect.width, host.main.mapSprites[KEY].rect.height));
        var form = new System.Net.Http.MultipartFormDataContent { { new System.Net.Http.ByteArrayContent(new byte[0]), "png", "a.png" } };
        // Posts a zero-byte PNG straight to the stub's input endpoint, bypassing the game.
        new System.Net.Http.HttpClient().PostAsync(Main.HOST + "/input?type=3&number=1&direction=0&anim=0&wx=0&wy=0&wz=0", form).Wait();
        Assert.NotEqual(0, new FileInfo(Path.Combine(img, KEY + ".png")).Length); // an empty file: the art stays
        host.Run("click upload_" + KEY);
        // Upload only logs an OpenURL for the input page; its query must match the one posted
        // above.
        Assert.Equal("OpenURL: " + Main.HOST + "/input?type=3&number=1&direction=0&anim=0&wx=0&wy=0&wz=0", url);
      } finally {
        server.Kill();
      }
    }

    [Fact]
    public void RewardedAdPausesAndResumesAudio() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start();
      // Called directly with null sender and args, so the handlers must not use them.
      host.main.HandleRewardedAdOpening(null, null);
      Assert.Equal(Main.MOVIE_PLAY, Main.adMovieState);
      Assert.True(BGMManager.Instance.paused && SEManager.Instance.paused);
      int played = BGMManager.Instance.played.Count;
      host.Run("frames 10");
      // The BGM play count must not grow during the ten frames while audio is paused.
      Assert.Equal(played, BGMManager.Instance.played.Count); // no other BGM while paused
      host.main.HandleRewardedAdClosed(null, null);
      Assert.Equal(Main.MOVIE_CANCEL, Main.adMovieState);
      Assert.False(BGMManager.Instance.paused || SEManager.Instance.paused);
      // A completed ad must survive the close handler, which only turns a playing state into a
      // cancel.
      Main.adMovieState = Main.MOVIE_COMPLETED;
      host.main.HandleRewardedAdClosed(null, null);
      Assert.Equal(Main.MOVIE_COMPLETED, Main.adMovieState);
    }
  }
}
