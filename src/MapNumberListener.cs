using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public class MapNumberListener : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler {
    public Func<int, UniTask> func;
    public int number;
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
    }
  }
}
