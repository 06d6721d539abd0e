using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class StaffInfo {
    public int staffNumber, level, maxLevel, isLevelUp;
  }
}
