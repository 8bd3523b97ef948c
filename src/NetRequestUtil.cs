// The game's own HTTP helper: UnityWebRequests sent in coroutines, network state watched.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends UnityWebRequests inside coroutines on this singleton and reports results through
/// callbacks. It also polls internet reachability each frame and raises networkStateChange when it
/// changes. Post passes only successful responses to its callback and sends failures to
/// reportUWRException. Texture and audio downloads always call back, with null on failure. Each
/// request goes through Send, which applies the headers, waits for completion and disposes the
/// request once the callback returns.
/// </summary>
public class NetRequestUtil : MonoBehaviourSingleton<NetRequestUtil>
{
    public event Action<UnityWebRequest> reportUWRException;
    public event Action<NetworkReachability> networkStateChange;

    private NetworkReachability _reachability;

    protected override void Awake()
    {
        base.Awake();
        // The state is seeded in Awake so Update raises the event only on a real change, not at
        // startup.
        _reachability = Application.internetReachability;
    }

    void Update()
    {
        var state = Application.internetReachability;
        if (state != _reachability)
        {
            _reachability = state;
            networkStateChange?.Invoke(state);
        }
    }

    public void Post(string url, WWWForm form, Action<UnityWebRequest> callback, Dictionary<string, string> headers)
    {
        StartCoroutine(Send(UnityWebRequest.Post(url, form), headers, request =>
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                callback?.Invoke(request);
            }
            else
            {
                Debug.LogError($"请求失败：{request.url} {request.error}");
                reportUWRException?.Invoke(request);
            }
        }));
    }

    public void GetTexture(string url, Action<Texture2D> callback)
    {
        StartCoroutine(Send(UnityWebRequestTexture.GetTexture(url), null, request =>
            callback?.Invoke(request.result == UnityWebRequest.Result.Success ? DownloadHandlerTexture.GetContent(request) : null)));
    }

    public void GetAudioClip(string url, Action<AudioClip> callback, AudioType type)
    {
        StartCoroutine(Send(UnityWebRequestMultimedia.GetAudioClip(url, type), null, request =>
            callback?.Invoke(request.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(request) : null)));
    }

    IEnumerator Send(UnityWebRequest request, Dictionary<string, string> headers, Action<UnityWebRequest> onDone)
    {
        // The request is disposed after onDone returns, so callbacks must read the response before
        // returning.
        using (request)
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            yield return request.SendWebRequest();
            onDone(request);
        }
    }
}
