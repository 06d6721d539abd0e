using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class UiManager {
    public const int STATE_OPENING = 0;
    public const int STATE_OPEN = 1;
    public const int RIGHT_UP_PARTS = 0;
    public const int LEFT_UP_DOWN_PARTS = 1;
    public const int RIGHT_DOWN_PARTS = 2;
    public const int RECT_CURSOR_CENTER = 3;
    public const int EDIT_RIGHT_PARTS = 4;
    public const int EDIT_LEFT_PARTS = 5;
    public const int EDIT_RECT_CURSOR_CENTER = 6;
    public const int EDIT_OP_PARTS = 7;
    public const int BATTLE_RIGHT_UP_PARTS = 8;
    public const int BATTLE_RIGHT_DOWN_PARTS = 9;
    public const int DENOMINATION_TYPE_COIN = 0;
    public const int DENOMINATION_TYPE_PRAYER = 1;
    public static Main main;
    public static void Init(Main m) {
    }
    public static void InitUiParts() {
    }
    public static void StartParts(int parts) {
    }
    public static void EndParts(int parts) {
    }
    public static int GetState(int parts) {
      return 0;
    }
    public static void Update(float dTime) {
    }
    public static void SetSelectedLevel(int level) {
    }
    public static void SetSelectedMaxLevel(int maxLevel) {
    }
    public static void SetLevelUpMaterialNumber(double mn, int type, int maxWidthType) {
    }
    public static void ChangeWaterBtnImage(bool on) {
    }
    public static void ChangeEditDeleteBtnImage(int drawMode) {
    }
  }
}
