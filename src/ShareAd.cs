/*
 * Serves as the single entry point the game calls for analytics and ads. After the first scene
 * loads, it starts three SDK wrappers, then fans tracking calls out to the Mta and Jillion
 * wrappers and keeps static load state for reward and banner ads. The init order matters because
 * JillionSdkManager.Init reads the device mid from MtaService. A persistent GameObject carrying
 * this component relays focus changes. A successful reward or banner load is reused by later load
 * calls until the ad is shown or cleared.
 */
using UnityEngine;
using MTA.Mid;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

/// <summary>
/// 对聚合服务SDK的最外层封装，统一在顶层处理。
/// </summary>
public sealed class ShareAd : MonoBehaviour
{
    /// <summary>
    /// 初始化安卓SDK
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void InitAndroidSdk()
    {
        Debug.Log("初始化Sdk");
        var channel = ShareConfig.Instance.CurrentChannel;
        MtaSdkMananger.Init(ShareConfig.Instance.Mta_Appkey, channel.ChannelName, ShareConfig.Instance.DebugEnable);
        PangolinSdkManager.Init(ShareConfig.Instance.Pangolin_AppKey, ShareConfig.Instance.Pangolin_AppName, ShareConfig.Instance.DebugEnable);
        // Jillion_AppKey must parse as an int. The default empty string throws FormatException
        // here, before the GameObject below is created.
        JillionSdkManager.Init(int.Parse(ShareConfig.Instance.Jillion_AppKey), ShareConfig.Instance.Jillion_AppName, channel.ChannelName);
        // Creating the object adds a ShareAd component, whose Awake also marks it persistent, so
        // focus events keep arriving across scene loads.
        DontDestroyOnLoad(new GameObject("[ShareAd]", typeof(ShareAd)));
    }

    /// <summary>
    /// 程序激活状态
    /// </summary>
    /// <param name="focus"></param>
    void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus" + focus);
        if (focus)
        {            
            JillionSdkManager.ActiveStart();
        }
        else
        {
            JillionSdkManager.ActiveEnd();
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 用于类似 Activity 的页面统计 ，需要与 TrackEndPage 配对使用
    /// </summary>
    /// <param name="pageName">页面的唯一标识符（一旦确定，请不要修改，否则会与之前的统计数据匹配失败）</param>
    public static void TrackBeginPage(string pageName)
    {
        MTA.MtaService.TrackBeginPage(pageName);
    }

    public static void TrackEndPage(string pageName)
    {
        MTA.MtaService.TrackEndPage(pageName);
    }

    /// <summary>
    /// 用于自定义事件跟踪（比如常见的计数事件）
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomKVEvent(string event_id, Dictionary<string, string> dict)
    {
        // Plain events go to both wrappers, while the Begin and End variants below go to Mta only.
        MtaSdkMananger.TrackCustomKVEvent(event_id, dict);
        JillionSdkManager.TrackCustomKVEvent(event_id, dict);
    }

    /// <summary>
    /// 用于自定义事件跟踪 （比如统计一个关卡的游戏时长）,需要与 TrackCustomEndKVEvent 配对使用
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomBeginKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaSdkMananger.TrackCustomBeginKVEvent(event_id, dict);
    }

    /// <summary>
    /// 用于自定义事件跟踪 （比如统计一个关卡的游戏时长）,需要与 TrackCustomBeginKVEvent 配对使用
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomEndKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaSdkMananger.TrackCustomEndKVEvent(event_id, dict);
    }

    /// <summary>
    /// 监控用户游戏副本等级
    /// </summary>
    /// <param name="level">用户当前等级</param>
    public static void SetUpdateLevel(int level)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // For example, level 5 becomes the Mta event "UpdataLevel" with {"Level": "5"}, while
        // Jillion gets its dedicated level call.
        dict.Add("Level", level.ToString());
        MtaSdkMananger.TrackCustomKVEvent("UpdataLevel",dict);
        JillionSdkManager.SetUpdateLevel(level);
    }

    /// <summary>
    /// 用户支付行为
    /// </summary>
    /// <param name="content_type">支付类型</param>
    /// <param name="content_id">支付ID</param>
    /// <param name="content_num">支付次数</param>
    /// <param name="payment_channel">支付渠道</param>
    /// <param name="currenc_amount">支付金额</param>
    public static void SetPurchase(string content_type, string content_id, int content_num,
                                    string payment_channel, int currenc_amount)
    {
        // Null strings are left out of the Mta dict, but both ints are always added. ("gem", null,
        // 1, "card", 600) yields content_type, payment_channel, content_num=1 and
        // currenc_amount=600.
        Dictionary<string, string> dict = new Dictionary<string, string>();
        if (content_type != null)
        {
            dict.Add("content_type", content_type.ToString());
        }
        if (content_id != null)
        {
            dict.Add("content_id", content_id.ToString());
        }
        if (payment_channel != null)
        {
            dict.Add("payment_channel", payment_channel.ToString());
        }
        dict.Add("content_num", content_num.ToString());
        dict.Add("currenc_amount", currenc_amount.ToString());

        MtaSdkMananger.TrackCustomKVEvent("Purchase", dict);
        // Jillion always receives a null content name, a null currency and is_success true.
        JillionSdkManager.SetPurchase(content_type, null, content_id, content_num, payment_channel, null, true, currenc_amount);
    }

    /// <summary>
    /// 上报渠道用户注册方式
    /// </summary>
    /// <param name="methon">方式</param>
    public static void SetRegister(string methon)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("Channel", methon);
        MtaSdkMananger.TrackCustomKVEvent("register", dict);
        JillionSdkManager.SetRegister(methon, true);
    }

    public static string GetCustomProperty(string key)
    {
        return MtaSdkMananger.GetCustomProperty(key);
    }


    public static void PingTestSpeed()
    {
        MtaSdkMananger.PingTestSpeed();
    }

    /// <summary>
    /// True only between a successful reward load and the next ShowRewardAd, load failure or video
    /// error.
    /// </summary>
    private static bool _videoLoaded;

    /// <summary>
    /// 加载激励视频广告
    /// </summary>
    /// <param name="loadCompleted">加载回调</param>
    /// <param name="videoCompleted">播放关闭回调</param>
    /// <param name="orientation">横竖屏</param>
    public static void LoadRewardAd(Action<bool> loadCompleted,Action<bool> videoCompleted, int orientation = 1)
    {
        // If an ad is already loaded, no new load starts: the new videoCompleted joins the stored
        // handler's multicast delegate, and loadCompleted fires at once, within this call.
        if (_videoLoaded)
        {
            _videoAdHandler.videoCompleted += videoCompleted;
            loadCompleted?.Invoke(true);
            return;
        }

        // handler is captured so the callbacks can tell whether they still belong to the current
        // load. A second call while this load is pending replaces _videoAdHandler and starts
        // another load.
        VideoAdHandler handler = _videoAdHandler = new VideoAdHandler();
        _videoAdHandler.videoLoadCompleted = (bool succeed) =>
        {
            if (succeed)
            {
                _videoLoaded = true;
            }
            else if (_videoAdHandler == handler)
            {
                // A failure clears the state, so the next call issues a fresh load. A failure of an
                // earlier load leaves a newer handler in place.
                _videoLoaded = false;
                _videoAdHandler = null;
            }
            // loadCompleted runs on both success and failure, after the state update.
            loadCompleted?.Invoke(succeed);
        };
        _videoAdHandler.videoError = () =>
        {
            // A video error from a superseded load leaves the current state alone.
            if (_videoAdHandler != handler) return;
            _videoLoaded = false;
            _videoAdHandler = null;
        };
        _videoAdHandler.videoCompleted = videoCompleted;

        PangolinSdkManager.LoadRewardAd(ShareConfig.Instance.CurrentChannel.RewardAdCodeId, orientation, _videoAdHandler);
    }

    private static VideoAdHandler _videoAdHandler;

    /// <summary>
    /// 播放视频
    /// </summary>
    public static void ShowRewardAd()
    {
        // Does nothing unless an ad is loaded. The state is cleared before showing, so the next
        // load requests a fresh ad, while the shown ad's proxy keeps its own handler and still
        // reports videoCompleted.
        if (!_videoLoaded) return;
        _videoLoaded = false;
        _videoAdHandler = null;
        PangolinSdkManager.ShowRewardAd();
    }

    public static void LoadAutoShowRewardAd(Action<bool> loadCompleted, Action<bool> videoCompleted, int orientation = 1)
    {
        // Shows the ad inside the load callback before forwarding the result. With a cached ad,
        // this happens within this call.
        LoadRewardAd((bool completed) =>
        {
            if (completed) ShowRewardAd();
            loadCompleted?.Invoke(completed);
        }, videoCompleted,orientation);
    }

    private static bool _bannerLoaded;

    private static AdHandler _bannerHandler;

    /// <summary>
    /// A pending banner load is not tracked, so every call made before one succeeds starts another
    /// load. A width of 0 means the full Screen.width, for example 1080 on a screen 1080 pixels
    /// wide.
    /// </summary>
    public static void LoadBannerAd(Action<bool> loadCompleted, int width = 0, int height = 0)
    {
        if (_bannerLoaded)
        {
            loadCompleted?.Invoke(true);
            return;
        }

        AdHandler handler = new AdHandler();
        handler.adLoadCompleted += (bool succeed) =>
        {
            if (succeed) _bannerLoaded = true;
            loadCompleted?.Invoke(succeed);
        };
        _bannerHandler = handler;
        if (width == 0)
        {
            width = Screen.width;
        }
        PangolinSdkManager.LoadBannerAd(ShareConfig.Instance.CurrentChannel.BannerCodeId, width, height, handler);
    }


    public static void LoadAutoShowBanner(Action<bool> loadCompleted, int width = 0, int height = 0)
    {
        LoadBannerAd((bool succeed) =>
        {
            if (succeed) ShowBanner();
            loadCompleted?.Invoke(succeed);
        }, width, height);
    }


    public static void ShowBanner()
    {
        // Shows only after a successful load that ClearBanner has not reset since.
        if (!_bannerLoaded || _bannerHandler == null) return;
        PangolinSdkManager.ShowBannerAd();
    }

    public static void ClearBanner()
    {
        // With both fields reset, the next LoadBannerAd or IfNeedShowBannerAd loads a new banner.
        _bannerLoaded = false;
        _bannerHandler = null;
        PangolinSdkManager.CloseBannerAd();
    }

    public static void IfNeedShowBannerAd()
    {
        if (_bannerLoaded) return;
        LoadAutoShowBanner(null);

    }

    public static void ShowSplashAd(Action<bool> loadCompleted, Action videoClose, int timeOut)
    {
        // One videoClose runs on skip, time-out and close. loadCompleted gets true on load, or
        // false after a load error.
        VideoAdHandler handler = new VideoAdHandler();
        handler.videoLoadCompleted = loadCompleted;
        handler.videoSkip = videoClose;
        handler.videoTimerOver = videoClose;
        handler.videoClosed = videoClose;

        PangolinSdkManager.LoadSplashAd(ShareConfig.Instance.CurrentChannel.SplashAdCodeId, timeOut, handler);
    }

    static void DebugAdError(int code, string error)
    {
        Debug.Log($"广告加载失败 Code:{code}, error:{error}");
    }
}
