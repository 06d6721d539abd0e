using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class TapObjectInfo {
    public MapChip mc;
    public Character chara;
    public Vector3 mapPos;
    public int waterSrcIndex;
    public bool isEnter;
    public bool isSanpo;
    public TapObjectInfo(MapChip mc, Character chara, Vector3 mapPos, int waterSrcIndex, bool isEnter, bool isSanpo) {
    }
    public int GetOriginMci() {
      return 0;
    }
  }
}
