// Stand-in for the KanKikuchi AudioManager asset. There is no sound device here:
// the managers keep and log what plays.
using System.Collections.Generic;
using UnityEngine;

namespace KanKikuchi.AudioManager {
  public abstract class AudioManagerBase : MonoBehaviour {
    public float baseVolume = 1;
    public bool paused;
    /// <summary>Every path asked to play, in order.</summary>
    public readonly List<string> played = new List<string>();

    public void ChangeBaseVolume(float volume) { baseVolume = volume; }

    public void Play(string path, float volumeRate = 1, float delay = 0, float pitch = 1) {
      played.Add(path);
      Debug.Log(GetType().Name + " play " + path);
    }

    public bool IsPlaying() => played.Count > 0; // a paused player still counts as playing: Main.Update starts no other BGM meanwhile
    public void Pause() { paused = true; }
    public void UnPause() { paused = false; }
  }

  public class BGMManager : AudioManagerBase {
    public static BGMManager Instance;
    void Awake() { Instance = this; }
  }

  public class SEManager : AudioManagerBase {
    public static SEManager Instance;
    void Awake() { Instance = this; }
  }
}
