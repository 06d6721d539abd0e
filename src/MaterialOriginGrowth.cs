using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class MaterialOriginGrowth {
    public const int MATERIAL_TYPE_COIN = 0;
    public const int MATERIAL_TYPE_PRAYER = 1;
    public byte grade;
    public int GetMaterialType() {
      return 0;
    }
  }
}
