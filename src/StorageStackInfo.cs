using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class StorageStackInfo {
    public int level, maxLevel;
  }
}
