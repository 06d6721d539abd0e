using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class GeneManager {
    public static int GetDropKind(int geneLevel, int eventNumber) {
      return 0;
    }
    public static string GetHelp1Str(int geneLevel, int eventNumber) {
      return "";
    }
    public static string GetHelp2Str(int dropKind, int geneLevel) {
      return "";
    }
  }
}
