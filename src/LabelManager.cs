/*
 * Floating text labels. Add spawns a copy of the chip text prefab at a world position, and Update
 * moves each label up and destroys it after one second. labels and times are parallel lists that
 * must keep the same length and order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JinjaW {
  public static class LabelManager {
    const float LIFE_TIME = 1;
    static Main main;
    static List<GameObject> labels = new List<GameObject>();
    static List<float> times = new List<float>();

    /// <summary>
    /// 初期化する
    /// </summary>
    public static void Init(Main m) {
      main = m;
      labels.Clear();
      times.Clear();
    }

    /// <summary>
    /// worldPosにラベルを表示する
    /// </summary>
    public static void Add(string text, Vector3 worldPos) {
      GameObject go = GameObject.Instantiate(main.chipTextPrefab);
      go.GetComponent<Text>().text = text;
      go.transform.position = worldPos;
      go.SetActive(true);
      labels.Add(go);
      // Each label's age starts at 0 and grows in Update.
      times.Add(0);
    }

    /// <summary>
    /// ラベルを上昇させ、1秒で消す
    /// </summary>
    public static void Update(float dTime, Main main) {
      // Walking backwards lets RemoveAt drop entries without skipping the next one.
      for (int i = labels.Count - 1; i >= 0; i--) {
        times[i] += dTime;
        if (times[i] >= LIFE_TIME) {
          Object.Destroy(labels[i]);
          labels.RemoveAt(i);
          times.RemoveAt(i);
        } else {
          // Rising by dTime each frame moves a label about one world unit over its one-second
          // life.
          labels[i].transform.position = labels[i].transform.position + new Vector3(0, dTime, 0);
        }
      }
    }
  }
}
