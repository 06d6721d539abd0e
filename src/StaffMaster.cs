using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class StaffMaster {
    public int staffType;
  }
}
