using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class StorageDisp {
    public int type, number;
  }
}
