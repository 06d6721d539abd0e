// Stand-in for Unity's Addressables package: assets are read from Assets/Addressables.
// TextAsset <key>.bytes, Sprite <key>.png, SpriteAtlas the folder <key>/ of PNGs; an unknown key fails.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine.U2D;

namespace UnityEngine.AddressableAssets {
  public struct AsyncOperationHandle<T> {
    public Task<T> Task;
  }

  public static class Addressables {
    public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) {
      string path = Path.Combine(Application.dataPath, "Addressables", key);
      object asset = null;
      if (typeof(T) == typeof(TextAsset) && File.Exists(path + ".bytes")) {
        asset = new TextAsset { name = key, bytes = File.ReadAllBytes(path + ".bytes") };
      } else if (typeof(T) == typeof(Sprite) && File.Exists(path + ".png")) {
        asset = Sprite.FromFile(path + ".png");
      } else if (typeof(T) == typeof(SpriteAtlas) && Directory.Exists(path)) {
        asset = new SpriteAtlas { name = key, folder = path };
      }
      if (asset == null) {
        return new AsyncOperationHandle<T> { Task = System.Threading.Tasks.Task.FromException<T>(new InvalidOperationException("InvalidKeyException: " + key)) };
      }
      // The asset is read before the handle returns, so its task is already complete; Unity's
      // Addressables loads the asset asynchronously.
      return new AsyncOperationHandle<T> { Task = System.Threading.Tasks.Task.FromResult((T)asset) };
    }
  }
}
