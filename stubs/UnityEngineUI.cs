// Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems) and for
// UnityEngine.U2D (SpriteAtlas, PixelPerfectCamera): only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.EventSystems {
  public class PointerEventData {
  }

  public interface IPointerClickHandler {
    void OnPointerClick(PointerEventData eventData);
  }
}

namespace UnityEngine.UI {
  using UnityEngine.EventSystems;

  public class Text : Behaviour {
    public string text = "";
    public Color color = Color.white;
  }

  public class Image : Behaviour {
    public Sprite sprite;
    public Color color = Color.white;
  }

  public class Button : Behaviour, IPointerClickHandler {
    public class ButtonClickedEvent {
      readonly List<Action> listeners = new List<Action>();
      public void AddListener(Action call) { listeners.Add(call); }
      public void RemoveAllListeners() { listeners.Clear(); }
      public void Invoke() { listeners.ForEach(l => l()); }
    }

    public ButtonClickedEvent onClick = new ButtonClickedEvent();

    public void OnPointerClick(PointerEventData eventData) {
      onClick.Invoke();
    }

    internal override Component Copy() {
      Button b = (Button)base.Copy();
      b.onClick = new ButtonClickedEvent(); // runtime listeners are not copied, as in Unity
      return b;
    }
  }
}

namespace UnityEngine.U2D {
  /// <summary>A folder of PNGs named by sprite key.</summary>
  public class SpriteAtlas : Object {
    internal string folder;
    public Sprite GetSprite(string name) {
      string path = Path.Combine(folder, name + ".png");
      return File.Exists(path) ? Sprite.FromFile(path) : null;
    }
  }

  public class PixelPerfectCamera : Behaviour {
    public int assetsPPU = 12;
    public int refResolutionX, refResolutionY;
  }
}
