using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Test : MonoBehaviour
{
    public GifImage GifImage;
    void Awake()
    {
        StartCoroutine(em());
    }
    public string FileName = "";

    /// <summary>
    /// Downloads a GIF and hands its raw bytes to GifImage once the download finishes.
    /// </summary>
    IEnumerator em()
    {
        WWW www = new WWW("https://cdn.example/upload/3.gif");
        yield return www;

        GifImage.SetBytes(www.bytes);
    }
}
