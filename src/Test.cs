using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Test : MonoBehaviour
{
    public GifImage GifImage;
    void Awake()
    {
        StartCoroutine(DownloadGif());
    }
    public string FileName = "";

    /// <summary>
    /// Downloads a GIF and hands its raw bytes to GifImage once the download succeeds.
    /// </summary>
    IEnumerator DownloadGif()
    {
        using (WWW www = new WWW("https://cdn.example/upload/3.gif"))
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                GifImage.SetBytes(www.bytes);
            }
        }
    }
}
