using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class MapChip {
    public MapObject mo;
    public byte cx, cy, cz, pbi;
    public GameObject go;
    public void Clear() {
    }
    public void Move(MapChip dst, int x, int y, int z) {
    }
    public bool isGround() {
      return false;
    }
    public bool isGroundStep() {
      return false;
    }
    public bool isGroundSea() {
      return false;
    }
    public bool isGroundSeaStep() {
      return false;
    }
    public bool isTappableObject(bool withWaterSrc) {
      return false;
    }
  }
}
