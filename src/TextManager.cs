/*
 * Loads a language's table of id to text from a tab-separated resource and looks texts up by id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JinjaW {
  /// <summary>
  /// 表示文字列を管理する。Resources/texts_&lt;言語&gt;.txt（id タブ 文字列）から読む
  /// </summary>
  public static class TextManager {
    static Dictionary<int, string> texts = new Dictionary<int, string>();

    /// <summary>
    /// 言語の文字列を読み込む
    /// </summary>
    public static void Init(int lang) {
      texts.Clear();
      TextAsset asset = Resources.Load<TextAsset>("texts_" + lang);
      if (asset == null) {
        Debug.Log("texts_" + lang + " not found");
        return;
      }
      foreach (string line in asset.text.Split('\n')) {
        // Trailing carriage returns are stripped, so CRLF files parse the same; columns after the
        // second are ignored.
        string[] cols = line.TrimEnd('\r').Split('\t');
        if (cols.Length >= 2 && int.TryParse(cols[0], out int id)) {
          // A later line with the same id overwrites the earlier one, and the two characters
          // backslash and n become a real newline.
          texts[id] = cols[1].Replace("\\n", "\n");
        }
      }
    }

    /// <summary>
    /// idの文字列を返す（無ければ空文字）
    /// </summary>
    public static string Get(int id) {
      return texts.TryGetValue(id, out string s) ? s : "";
    }
  }
}
