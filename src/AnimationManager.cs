/*
 * Steps the sprites of animated map chips once per 0.5 s of accumulated time, using the dictionary
 * passed to SetSprites. The chip indexes to animate are gathered on the first tick and reused
 * until ClearAnimationTargets drops them. A shared frame counter, taken modulo each object's
 * animationNum, picks each object's current frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class AnimationManager {
    const float FRAME_TIME = 0.5f;
    static Dictionary<string, Sprite> sprites;
    static List<int> targets;
    static float time;
    static int frame;

    /// <summary>
    /// マップの画像を設定する
    /// </summary>
    public static void SetSprites(Dictionary<string, Sprite> s) {
      sprites = s;
    }

    /// <summary>
    /// 0.5秒ごとにアニメーションするオブジェクトの画像を次のコマにする
    /// </summary>
    public static void Update(float dTime) {
      time += dTime;
      MapChip[] chips = UiManager.main?.mapChips;
      // Time keeps building up while the chips or sprites are missing, so the first tick after
      // they appear fires at once.
      if (time < FRAME_TIME || chips == null || sprites == null) {
        return;
      }
      // The counter is set to zero, not reduced by 0.5, so any time past the threshold is lost.
      time = 0;
      frame++;
      // An empty list is also rebuilt, so a map with no animated chips is rescanned on every tick.
      if (targets == null || targets.Count == 0) {
        targets = new List<int>();
        for (int i = 0; i < chips.Length; i++) {
          if (chips[i]?.go != null && chips[i].mo != null && chips[i].mo.animationNum > 1) {
            targets.Add(i);
          }
        }
      }
      foreach (int mci in targets) {
        MapChip c = chips[mci];
        MapObject mo = c.mo;
        if (mo == null || c.go == null || mo.animationNum <= 1) {
          continue;
        }
        // The key's fifth field is the frame, for example frame 7 with animationNum 3 gives 1. A
        // missing key leaves s null, and the chip then shows no sprite.
        sprites.TryGetValue(mo.type + "_" + mo.number + "_" + mo.direction + "_" + frame % mo.animationNum + "_" + c.cx + "_" + c.cy + "_" + c.cz, out Sprite s);
        c.go.GetComponent<SpriteRenderer>().sprite = s;
      }
    }

    /// <summary>
    /// アニメーション対象を作り直させる
    /// </summary>
    public static void ClearAnimationTargets() {
      targets = null;
    }
  }
}
