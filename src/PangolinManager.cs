/*
 * Bridges Unity code to a Java ad manager. Static methods load and show reward, banner, splash and
 * interstitial ads through a lazily fetched Java singleton, and two AndroidJavaProxy classes carry
 * the Java callbacks back. Each proxy wraps a C# object of delegates and hands every callback to
 * UnityDispatcher.PostTask instead of invoking the delegates on the calling Java thread. Init must
 * come before the other methods. Failure callbacks also raise the matching completion delegate
 * with false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class PangolinSdkManager
{
    private static AndroidJavaObject _mgrInstance;

    /// <summary>
    /// 获取管理类实例对象
    /// </summary>
    /// <returns></returns>
    private static AndroidJavaObject GetMgrInstance()
    {
        // Later calls reuse the cached object, so getInstance runs once unless it returned null.
        if (_mgrInstance != null) return _mgrInstance;
        AndroidJavaObject mgrClass = new AndroidJavaObject("com.callalio.unityproject.PangolinManager");
        _mgrInstance = mgrClass.CallStatic<AndroidJavaObject>("getInstance");
        return _mgrInstance;
    }

    /// <summary>
    /// 初始化Pangolin
    /// </summary>
    /// <param name="appKey">平台分配的AppKey</param>
    public static void Init(string appKey, string appName, bool debugEnable)
    {
        // The SDK holder is initialized before the manager instance, and both get the same
        // activity. The holder's class handle is disposed right after the call.
        using (AndroidJavaClass managerClass = new AndroidJavaClass("com.callalio.unityproject.TTAdManagerHolder"))
            managerClass.CallStatic("InitTTAdSdk", Unity2Android.UnityPlayerActive, appKey, appName, debugEnable);

        GetMgrInstance().Call("InitPangolinManager", Unity2Android.UnityPlayerActive);
    }

    /// <summary>
    /// 加载激励广告
    /// </summary>
    /// <param name="codeId">广告ID</param>
    /// <param name="orientation">横竖屏</param>
    /// <param name="handler">回调</param>
    public static void LoadRewardAd(string codeId, int orientation, VideoAdHandler handler)
    {
        // Each load gets a new proxy, so the callbacks for this load reach only this handler.
        GetMgrInstance().Call("LoadRewardAd", codeId, orientation, new PVideoAdHandler(handler));
    }

    /// <summary>
    /// 播放视频
    /// </summary>
    public static void ShowRewardAd()
    {
        GetMgrInstance().Call("ShowRewardAd");
    }

    public static void LoadBannerAd(string codeId, int width, int height, AdHandler handler)
    {
        // width and height reach Java unchanged. ShareAd replaces a zero width with Screen.width
        // but passes a zero height through.
        GetMgrInstance().Call("LoadExpressBannerAd", codeId, width, height, new PAdHandler(handler));
    }

    public static void ShowBannerAd()
    {
        GetMgrInstance().Call("ShowExpressBannerAd");
    }

    public static void CloseBannerAd()
    {
        GetMgrInstance().Call("CloseExpressBannerAd");
    }

    public static void LoadSplashAd(string codeId, int timeOut, VideoAdHandler handler)
    {
        // timeOut reaches Java unchanged. The splash ad reports through the same proxy and
        // delegates as a reward ad.
        GetMgrInstance().Call("LoadSplashAd", codeId, timeOut, new PVideoAdHandler(handler));
    }

    public static void ShowSplashAd()
    {

    }

    public static void LoadInteractionAd(string codeId, int width, int height, AdHandler handler)
    {
        GetMgrInstance().Call("LoadExpressInteractionAd", codeId, width, height, new PAdHandler(handler));
    }

    public static void ShowInteractionAd()
    {
        GetMgrInstance().Call("ShowExpressInteractionAd");
    }

    /// <summary>
    /// These method names must match the Java interface exactly, since AndroidJavaProxy dispatches
    /// incoming calls by name. Renaming one stops that callback from reaching C#.
    /// </summary>
    private class PVideoAdHandler : AndroidJavaProxy
    {
        VideoAdHandler handler;

        public PVideoAdHandler(VideoAdHandler handler) : base("com.callalio.unityproject.PVideoAdHandler")
        {
            this.handler = handler;
        }

        public void onError(int id, string msg)
        {
            // A load error raises error and then videoLoadCompleted(false), so listeners that only
            // watch the load still see the failure.
            UnityDispatcher.PostTask(() =>
            {
                handler?.error?.Invoke(id, msg);
                handler?.videoLoadCompleted?.Invoke(false);
            });
        }

        public void onVideoLoadCompleted()
        {
            UnityDispatcher.PostTask(() => { handler?.videoLoadCompleted?.Invoke(true); });
        }

        public void onVideoShow()
        {
            UnityDispatcher.PostTask(() => { handler?.videoShow?.Invoke(); });
        }

        public void onVideoComplete()
        {
            // This is the only path that reports videoCompleted(true). Video errors and skipping
            // report false.
            UnityDispatcher.PostTask(() => { handler?.videoCompleted?.Invoke(true); });
        }

        public void onVideoRewardVerify(bool rewardVerify)
        {
            UnityDispatcher.PostTask(() => { });
        }

        public void onVideoError()
        {
            UnityDispatcher.PostTask(() =>
            {
                handler?.videoError?.Invoke();
                handler?.videoCompleted?.Invoke(false);
            });
        }

        public void onViewTimeOver()
        {
            UnityDispatcher.PostTask(() => { handler?.videoTimerOver?.Invoke(); });
        }

        public void onClose()
        {
            UnityDispatcher.PostTask(() =>
            {
                // Closing raises only videoClosed and leaves videoCompleted alone.
                handler.videoClosed?.Invoke();
            });
        }

        public void onSkipping()
        {
            UnityDispatcher.PostTask(() =>
            {
                handler?.videoSkip?.Invoke();
                handler?.videoCompleted?.Invoke(false);
            });
        }
    }

    /// <summary>
    /// Banner and interstitial loads share this proxy. Its show and close callbacks post empty
    /// tasks, so only errors, load results and render size reach the AdHandler.
    /// </summary>
    private class PAdHandler : AndroidJavaProxy
    {
        AdHandler handler;

        public PAdHandler(AdHandler handler)
            : base("com.callalio.unityproject.PAdHandler")
        {
            this.handler = handler;
        }

        public void onError(int id, string msg)
        {
            UnityDispatcher.PostTask(() =>
            {
                handler?.error?.Invoke(id, msg);
                handler?.adLoadCompleted?.Invoke(false);
            });
        }

        public void onAdShow()
        {
            UnityDispatcher.PostTask(() => { });
        }

        public void onAdClose()
        {
            UnityDispatcher.PostTask(() => { });
        }

        public void onLoadCompleted()
        {
            UnityDispatcher.PostTask(() => { handler?.adLoadCompleted?.Invoke(true); });
        }

        public void onRenderSize(float width, float height)
        {
            UnityDispatcher.PostTask(() => { handler?.renderSize?.Invoke(width, height); });
        }
    }
}

/// <summary>
/// Delegates for reward and splash ads. Any of them may be left null, since the proxy invokes them
/// with ?.Invoke.
/// </summary>
public class VideoAdHandler
{
    public Action<int, string> error;
    public Action<bool> videoLoadCompleted;
    public Action videoShow;
    public Action videoError;
    public Action videoClosed;
    public Action<bool> videoCompleted;
    public Action videoSkip;
    public Action videoTimerOver;
}

/// <summary>
/// Delegates for banner and interstitial ads. adLoadCompleted gets false right after error when a
/// load fails.
/// </summary>
public class AdHandler
{
    public Action<int, string> error;
    public Action<bool> adLoadCompleted;
    public Action<float, float> renderSize;
}
