// Stand-in for the GIF player plugins (UniGifImage, GifImage): frames decoded with StbImageSharp, stepped on a RawImage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GifImage : MonoBehaviour
{
    readonly List<(Texture2D tex, float delay)> frames = new();
    int index;
    float timer;
    internal bool playing;

    public void SetBytes(byte[] bytes) => Show(bytes, true);

    internal bool Show(byte[] bytes, bool play)
    {
        frames.Clear();
        index = 0;
        timer = 0;
        playing = false;
        try
        {
            foreach (var f in ImageResult.AnimatedGifFramesFromStream(new MemoryStream(bytes), ColorComponents.RedGreenBlueAlpha))
            {
                var t = new Texture2D(f.Width, f.Height);
                t.LoadRawTextureData((byte[])f.Data.Clone());
                t.Apply();
                frames.Add((t, f.DelayInMs > 0 ? f.DelayInMs / 1000f : 0.1f));
            }
            if (frames.Count == 0) throw new InvalidDataException("no frames");
        }
        catch (Exception e)
        {
            frames.Clear();
            Debug.LogError("GIF decode failed: " + e.Message);
            return false;
        }
        GetComponent<RawImage>().texture = frames[0].tex;
        playing = play;
        return true;
    }

    protected void Update()
    {
        if (!playing) return;
        int i = index;
        for (timer += Time.deltaTime; timer >= frames[index].delay; index = (index + 1) % frames.Count) timer -= frames[index].delay;
        if (i != index) GetComponent<RawImage>().texture = frames[index].tex;
    }
}

public class UniGifImage : GifImage
{
    bool load, auto;
    Action<bool> done;
    public string url { get; private set; }
    public RawImage rawImage => GetComponent<RawImage>();

    public void SetGifFromUrl(string url, bool autoPlay = true, Action<bool> loaded = null)
    {
        this.url = url;
        auto = autoPlay;
        done = loaded;
        load = true;
        OnEnable();
    }

    public void Stop()
    {
        StopAllCoroutines();
        load = playing = false;
        url = null;
    }

    void OnEnable()
    {
        if (!load || !gameObject.activeInHierarchy) return;
        StopAllCoroutines();
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        using var req = UnityWebRequest.Get(url);
        yield return req.SendWebRequest();
        load = false;
        bool ok = req.result == UnityWebRequest.Result.Success;
        if (!ok) Debug.LogError($"GIF download failed: {req.url} {req.error}");
        ok = ok && Show(req.downloadHandler.data, auto);
        done?.Invoke(ok);
    }
}
