/*
 * Opens a loading window that animates a text with cycling dots. If nothing closes it within the
 * configured seconds, it closes itself and opens a TipWindow with the timeout message. LoadStart
 * and LoadEnd open and close it through PanelSystem, and each open restarts both coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingWidget : WindowView
{

    private Coroutine hideTimer;
    private Coroutine textEffect;

    Text text;
    void Awake()
    {
        text = Find<Text>("Text");
    }

    public static void LoadStart(LoadingData data = null)
    {
        PanelSystem.Instance.OpenWindow<LoadingWidget>(data);
    }

    string[] textStrings = new string[]{ ".","..","...",};

    protected override void OnOpen(object args = null)
    {
        base.OnOpen(args);
        LoadingData loadingData = args as LoadingData;

        if(loadingData == null)
            loadingData = defData;


        // Stopping the previous timer keeps only one timeout pending when the window is reopened
        // before closing.
        if (hideTimer != null)
        {
            StopCoroutine(hideTimer);
            hideTimer = null;
        }

        hideTimer = StartCoroutine(HideTimer(loadingData.time, loadingData.timeOutText));

        if (textEffect != null)
        {
            StopCoroutine(textEffect);
        }
        textEffect = StartCoroutine(TextEffect(loadingData.loadText));
    }

    private IEnumerator HideTimer(float timer, string timeOverText = "")
    {
        yield return new WaitForSeconds(timer);
        Close(null);
        PanelSystem.Instance.OpenWindow<TipWindow>(timeOverText);
    }

    IEnumerator TextEffect(string text)
    {
        int index = 0;
        this.text.text = text;
        while (true)
        {
            // index++ % 3 cycles the suffix ".", "..", "..." every half second, so the fourth tick
            // shows one dot again.
            this.text.text = text + textStrings[index++ % textStrings.Length];
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void OnDisable()
    {
        // Closing through LoadEnd before the deadline stops the timer here, so no TipWindow
        // appears.
        StopAllCoroutines();
    }

    public static void LoadEnd()
    {
        PanelSystem.Instance.CloseWindow("LoadingWidget", null);
    }

    /// <summary>
    /// Defaults used when OnOpen gets no LoadingData, e.g. a 4-second timeout.
    /// </summary>
    LoadingData defData = new LoadingData();
}

public class LoadingData
{
    public float time = 4;
    public string loadText = "加载中";

    public string timeOutText = "等待中，请稍后继续操作。";
}
