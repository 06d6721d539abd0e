/*
 * Turns Unity mouse, wheel and key state into integer codes kept in a set that callers test with
 * Check. ReadInput must run once per frame before any Check. Codes pile up until ClearInputs or
 * WaitInputs empties the set. It also tracks press, drag and release so callers can tell a tap
 * from a drag, and WaitInputs drops codes for a given time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// 入力(マウス、ホイール、キー)の管理
  /// </summary>
  public static class InputManager {
    public const int MD_TAP = 1;
    public const int MU_TAP = 2;
    public const int PINCH_OUT = 3;
    public const int PINCH_IN = 4;
    public const int SWIPE_UP = 5;
    public const int SWIPE_DOWN = 6;
    public const int ARROW_UP = 7;
    public const int ARROW_DOWN = 8;
    public const int ARROW_UP_HOLD = 9;
    public const int ARROW_DOWN_HOLD = 10;
    public const int EXIT = 2200;
    /// <summary>
    /// Pixels the pointer must move on either axis from the press point to count as a drag.
    /// </summary>
    const float DRAG_DISTANCE = 8;
    public static Vector3 msPos;
    public static Vector3 msPosPre;
    /// <summary>
    /// (-1, -1) means no press is in progress.
    /// </summary>
    public static Vector3 startPos = new Vector3(-1, -1, 0);
    static readonly HashSet<int> codes = new HashSet<int>();
    static bool isDown;
    static bool dragging;
    static bool notDragDone;
    /// <summary>
    /// Time of the latest ReadInput, used as the base for WaitInputs.
    /// </summary>
    static float now;
    static float waitEnd;

    /// <summary>
    /// 初期化
    /// </summary>
    public static void Init() {
      codes.Clear();
      startPos = new Vector3(-1, -1, 0);
      isDown = dragging = notDragDone = false;
      waitEnd = 0;
    }

    /// <summary>
    /// Unityの入力をこのフレームの入力コードにする
    /// </summary>
    public static void ReadInput(float time, float deltaTime) {
      now = time;
      msPosPre = msPos;
      msPos = Input.mousePosition;
      if (Input.GetMouseButtonDown(0)) {
        codes.Add(MD_TAP);
        isDown = true;
        dragging = notDragDone = false;
        startPos = msPos;
      }
      // For example, a press at (100, 100) followed by a move to (109, 100) gives 9 > 8, so
      // dragging turns on and stays on until release.
      if (isDown && !dragging && (System.Math.Abs(msPos.x - startPos.x) > DRAG_DISTANCE || System.Math.Abs(msPos.y - startPos.y) > DRAG_DISTANCE)) {
        dragging = true;
      }
      if (Input.GetMouseButtonUp(0)) {
        codes.Add(MU_TAP);
        // True only when the release never crossed the drag threshold, which makes it a tap.
        notDragDone = !dragging;
        isDown = dragging = false;
        startPos = new Vector3(-1, -1, 0);
      }
      // Wheel up adds PINCH_OUT and wheel down adds PINCH_IN, so the wheel feeds the same codes as
      // pinching.
      if (Input.mouseScrollDelta.y > 0) {
        codes.Add(PINCH_OUT);
      } else if (Input.mouseScrollDelta.y < 0) {
        codes.Add(PINCH_IN);
      }
      AddKey(KeyCode.UpArrow, ARROW_UP, ARROW_UP_HOLD);
      AddKey(KeyCode.DownArrow, ARROW_DOWN, ARROW_DOWN_HOLD);
      if (Input.GetKeyDown(KeyCode.Escape)) {
        codes.Add(EXIT);
      }
      if (time < waitEnd) { // 待ちの間もボタンの状態は追い、入力コードは捨てる（押した時のMD_TAPはドラッグの起点なので残す）
        codes.RemoveWhere(c => c != MD_TAP);
      }
    }

    static void AddKey(KeyCode key, int down, int hold) {
      if (Input.GetKeyDown(key)) {
        codes.Add(down);
      }
      // The down code fires only on the press frame; the hold code fires on every frame the key is
      // held, including the press frame.
      if (Input.GetKey(key)) {
        codes.Add(hold);
      }
    }

    /// <summary>
    /// 入力コードの消去
    /// </summary>
    public static void ClearInputs() {
      codes.Clear();
    }

    /// <summary>
    /// 指定秒数、入力を無視する
    /// </summary>
    public static void WaitInputs(float seconds) {
      codes.Clear();
      // Uses now from the last ReadInput, so the wait counts from the current frame's time.
      waitEnd = now + seconds;
    }

    /// <summary>
    /// 入力コードがあるか
    /// </summary>
    public static bool Check(int code) {
      return codes.Contains(code);
    }

    /// <summary>
    /// ドラッグ中か
    /// </summary>
    public static bool isDrag() {
      return dragging;
    }

    /// <summary>
    /// 離したのがドラッグでもピンチでもなかったか
    /// </summary>
    public static bool isNotDragOrPinchDone() {
      return notDragDone;
    }
  }
}
