using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class PutBuilding {
    public int pbi, mci, level, maxLevel, workerIndex;
  }
}
