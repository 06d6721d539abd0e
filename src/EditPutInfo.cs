using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class EditPutInfo {
    public const int PUT_TYPE_PUT = 0;
    public const int PUT_TYPE_REMOVE = 1;
    public int putType, type, number, pbi, level, maxLevel, workerIndex;
    public EditPutInfo(int putType, int type, int number, int pbi, int level, int maxLevel, int workerIndex) {
    }
  }
}
