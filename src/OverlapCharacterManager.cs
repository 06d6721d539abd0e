/*
 * Keeps a list of characters; DeleteAll destroys each one's GameObject and then empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  public static class OverlapCharacterManager {
    static List<Character> characters = new List<Character>();

    /// <summary>
    /// 重なり表示のキャラを全て削除する
    /// </summary>
    public static void DeleteAll() {
      foreach (Character c in characters) {
        Object.Destroy(c.go);
      }
      characters.Clear();
    }
  }
}
