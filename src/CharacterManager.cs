using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class CharacterManager {
    public static Dictionary<int, Character> characters = new Dictionary<int, Character>();
    public static Character Add(int charaType, int detailNo, int x, int y, int z, int number, int direction, Main main) {
      return null;
    }
    public static void Set(int x, int y, int z, int number, int direction, Main main) {
    }
    public static void Start() {
    }
    public static void Stop() {
    }
    public static void Update(float dTime, Main main) {
    }
    public static void Remove(Character chara) {
    }
    public static void MoveAll(int x, int y, int z) {
    }
    public static void DeleteAll() {
    }
  }
}
