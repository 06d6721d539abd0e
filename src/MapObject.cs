using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class MapObject {
    public const int TYPE_GROUND = 1;
    public const int TYPE_STEP = 2;
    public const int TYPE_BUILDING = 3;
    public const int TYPE_TREE = 4;
    public const int TYPE_ETC = 5;
    public const int TYPE_BEAST = 6;
    public const int TYPE_CHARA = 7;
    public const int TYPE_SUIJINKYO = 8;
    public const int TYPE_SHRINE = 9;
    public const int NUM_ETC_ENTER = 1;
    public const int NUM_ETC_SANPO = 2;
    public const int NUM_ETC_WATER_SRC = 3;
    public byte type;
    public byte number;
    public byte direction;
    public byte wx;
    public byte wy;
    public byte wz;
    public byte animationNum;
    public MaterialOriginGrowth mog = new MaterialOriginGrowth();
    public bool isBuilding() {
      return false;
    }
    public bool isTree() {
      return false;
    }
    public bool isEtc() {
      return false;
    }
    public bool isSuijinkyo() {
      return false;
    }
    public bool isWaterSrc() {
      return false;
    }
  }
}
