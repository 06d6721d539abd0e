// Stand-in for UnityEngine.Networking (UnityWebRequest): a real HTTP GET through HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
  public class DownloadHandler {
    public byte[] data;
    public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
  }

  public class DownloadHandlerTexture : DownloadHandler {
    /// <summary>The PNG's texture, its size read from the header; null if the body is no PNG.</summary>
    public static Texture2D GetContent(UnityWebRequest www) => Texture2D.FromPng(www.downloadHandler.data);
  }

  public class UnityWebRequestAsyncOperation {
    public Task task;
  }

  public class UnityWebRequest : IDisposable {
    /// <summary>
    /// Requests time out after ten seconds here, while a Unity request has no timeout by default.
    /// </summary>
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    public string url;
    public DownloadHandler downloadHandler = new DownloadHandler();
    public bool isNetworkError, isHttpError;
    public string error;

    public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

    public UnityWebRequestAsyncOperation SendWebRequest() {
      return new UnityWebRequestAsyncOperation { task = Send() };
    }

    async Task Send() {
      try {
        using (HttpResponseMessage res = await client.GetAsync(url)) {
          downloadHandler.data = await res.Content.ReadAsByteArrayAsync();
          if (!res.IsSuccessStatusCode) {
            isHttpError = true;
            error = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
          }
        }
      } catch (Exception e) {
        isNetworkError = true;
        error = e.Message;
      }
    }

    /// <summary>
    /// Dispose does nothing here, whereas Unity's frees the request's native resources.
    /// </summary>
    public void Dispose() {
    }
  }

  public static class UnityWebRequestTexture {
    public static UnityWebRequest GetTexture(string url) => new UnityWebRequest { url = url, downloadHandler = new DownloadHandlerTexture() };
  }
}
