using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class FlagManager {
    public const int OFF = 0;
    public const int ON = 1;
    public static async UniTask LoadFromLocal() {
    }
    public static void CheckAndSaveSync() {
    }
    public static int GetLang() {
      return 0;
    }
    public static int GetBattleSpeedIndex() {
      return 0;
    }
    public static int GetBgmVol() {
      return 0;
    }
    public static int GetSeVol() {
      return 0;
    }
    public static int GetTutorialStep() {
      return 0;
    }
    public static void SetTutorialStep(int step) {
    }
    public static int GetStone() {
      return 0;
    }
    public static void SetStone(int stone) {
    }
    public static int GetGeneEventNumber() {
      return 0;
    }
    public static int GetEventLevel(int eventNumber) {
      return 0;
    }
    public static void SetEventLevel(int eventNumber, int level) {
    }
    public static int GetEventTicketF() {
      return 0;
    }
    public static void SetEventTicketF(int n) {
    }
    public static int GetEventTicketM() {
      return 0;
    }
    public static void SetEventMovieCount(int n) {
    }
    public static int GetHoohCount() {
      return 0;
    }
    public static void SetHoohCount(int n) {
    }
  }
}
