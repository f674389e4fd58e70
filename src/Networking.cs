using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// HTTP requests whose callbacks run on the main thread in a later frame.
/// </summary>
public static class Networking
{
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// A failed request or an error status goes to onError with its message.
    /// </summary>
    public static void Fetch(string url, Action<string> onSuccess, Action<string> onError)
    {
        Request(url, response => response.Content.ReadAsStringAsync(), onSuccess, onError);
    }

    /// <summary>
    /// Fetches the character model named by hash from the master server and makes a GameObject of it,
    /// kept inactive when inactive is set.
    /// </summary>
    public static void DownloadModel(string hash, Action<GameObject> onLoaded, bool inactive)
    {
        Request(LobbyNetworkManager.masterserverUrl + "/models/" + hash, response => response.Content.ReadAsByteArrayAsync(),
            bytes =>
            {
                Debug.Log("Downloaded model " + hash + " (" + bytes.Length + " bytes)");
                GameObject model = new GameObject(hash);
                model.AddComponent<Animation>();
                model.SetActive(!inactive);
                onLoaded(model);
            },
            err => { Debug.LogError(err); });
    }

    private static void Request<T>(string url, Func<HttpResponseMessage, Task<T>> read, Action<T> onSuccess, Action<string> onError)
    {
        Task<T> task = Task.Run(async () =>
        {
            HttpResponseMessage response = await client.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException("HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + url);
            return await read(response);
        });
        HelperFunction.Run(Complete(task, onSuccess, onError));
    }

    private static IEnumerator Complete<T>(Task<T> task, Action<T> onSuccess, Action<string> onError)
    {
        yield return new WaitUntil(() => task.IsCompleted);
        if (task.IsCompletedSuccessfully) onSuccess(task.Result);
        else onError(task.Exception.InnerException.Message);
    }
}
