using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class MapObjects {
    public static Dictionary<string, MapObject> mapObjects = new Dictionary<string, MapObject>();
  }
}
