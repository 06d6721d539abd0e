/*
 * Forwards a pointer click on this object to the assigned func with the stored number and awaits
 * it. Nothing happens while func is null.
 */
using System;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  /// <summary>
  /// マップ番号プレートのクリック
  /// </summary>
  public class MapNumberListener : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler {
    public Func<int, UniTask> func;
    public int number;

    /// <summary>
    /// クリックでfunc(number)を呼ぶ
    /// </summary>
    public async void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
      if (func != null) {
        await func(number);
      }
    }
  }
}
