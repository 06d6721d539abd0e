using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class StorageInfo {
    public int type, number, count, total, stackIndex;
  }
}
