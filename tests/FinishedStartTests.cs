/*
 * Checks the state a new save reaches once Game.Start ends: the mode and UI parts, the enter and
 * sanpo positions, a staff on a walkable chip, the route from main to shrine, water reserves and
 * the map selector. The other tests put trees, water sources or ground and check that routes and
 * water follow.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace JinjaW.Tests {
  public class FinishedStartTests {
    const int MTS = RouteManager.TYPE_MAIN_TO_SHRINE;

    /// <summary>
    /// Chip index in x, then y, then z order, scaled by Main's map sizes.
    /// </summary>
    static int Mci(int x, int y, int z) {
      return x + y * Main.MAP_SIZE_X + z * Main.MAP_SIZE_X * Main.MAP_SIZE_Y;
    }

    [Fact]
    public void NewPlayerStartEndsWithEverythingUp() {
      if (Game.Isolated(this)) {
        return;
      }
      var host = Game.Start(Game.NewSaveDir());
      Main main = host.main;
      Assert.Equal(Main.NORMAL_MODE, main.currentMode);
      Assert.True(main.statusParts.activeSelf);
      Assert.Equal(UiManager.STATE_OPEN, UiManager.GetState(UiManager.RIGHT_UP_PARTS));
      Assert.False(main.editRightParts.activeSelf || main.editLeftParts.activeSelf || main.editOpParts.activeSelf);
      Assert.True(EnterManager.go.activeSelf);
      Assert.Equal(new Vector3(29, 29, 2), EnterManager.mapPos);
      Assert.Equal(new Vector3(29, 20, 2), SanpoManager.mapPos);
      Assert.All(new[] { 0, 9, 10 }, i => Assert.True(MapManager.objTypes[i] > 0, "objTypes " + i));
      Character staff = CharacterManager.characters.Values.Single(c => c.charaType == Character.STAFF_TYPE);
      Vector3 p = staff.gamePos;
      Assert.True(RouteManager.isWalkable((int)p.x, (int)p.y, (int)p.z));
      Assert.InRange(RouteManager.GetDirection(MTS, 29, 29, 2), 0, 3);
      // Row y = 31 from x 20 to 31 holds water on a new save, while (20, 30) beside it holds none.
      Assert.All(Enumerable.Range(20, 12), x => Assert.True(WaterManager.waterReserves[Mci(x, 31, 2)] > 0, "water " + x));
      Assert.Equal(0, WaterManager.waterReserves[Mci(20, 30, 2)]);
      Assert.All(Enumerable.Range(1, 20), n => Assert.NotNull(GameObject.Find("map_number_" + n)));
      Assert.Contains("hammerPanel: 1/1\n", host.Run("screen"));
    }

    [Fact]
    public void ChipsCutOffByWallsOrWaterGetNoDirection() {
      if (Game.Isolated(this)) {
        return;
      }
      Main main = Game.Start(Game.NewSaveDir()).main;
      Assert.InRange(RouteManager.GetDirection(MTS, 26, 26, 2), 0, 3);
      Assert.InRange(RouteManager.GetDirection(MTS, 30, 20, 2), 0, 3);
      MapObject tree = MapObjects.mapObjects["4_1_0"];
      // Trees on the four neighbors of (26, 26) wall it in. The water source at (28, 18) then
      // leaves (28, 25) and (30, 20) without a direction.
      foreach (var (x, y) in new[] { (25, 26), (27, 26), (26, 25), (26, 27) }) {
        main.PutMapObject(tree, x, y, 2);
      }
      WaterManager.SetWaterSrc(1, 28, 18, 2, main);
      // SetRoute is called again so the directions read below reflect the trees and water.
      RouteManager.SetRoute(MTS, -1, 0, 0, 0);
      Assert.Equal(-1, RouteManager.GetDirection(MTS, 26, 26, 2));
      Assert.Equal(-1, RouteManager.GetDirection(MTS, 28, 25, 2));
      Assert.Equal(-1, RouteManager.GetDirection(MTS, 30, 20, 2));
      // (24, 26) lies outside the walled chip and keeps a direction.
      Assert.InRange(RouteManager.GetDirection(MTS, 24, 26, 2), 0, 3);
    }
  
    [Fact]
    public void WaterFlowsOnAndFallsToLowerGroundOnly() {
      if (Game.Isolated(this)) {
        return;
      }
      Main main = Game.Start(Game.NewSaveDir()).main;
      main.PutMapObject(MapObjects.mapObjects["1_1_0"], 17, 24, 0); // lower ground beside map 1's edge
      // Water from (19, 24) runs to (18, 24) on its own layer and falls to layer 1 at (17, 24),
      // above the ground put on layer 0. It leaves none on layer 2 there and none at (16, 24, 0).
      WaterManager.SetWaterSrc(2, 19, 24, 2, main);
      Assert.True(WaterManager.waterReserves[Mci(18, 24, 2)] > 0);
      Assert.True(WaterManager.waterReserves[Mci(17, 24, 1)] > 0);
      Assert.Equal(0, WaterManager.waterReserves[Mci(17, 24, 2)]);
      Assert.Equal(0, WaterManager.waterReserves[Mci(16, 24, 0)]);
    }
  }
}
