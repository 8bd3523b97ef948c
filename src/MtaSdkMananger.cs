using UnityEngine;
using MTA;

/// <summary>
/// Starts the MTA SDK and forwards page and custom-event tracking to it.
/// </summary>
public class MtaSdkMananger
{
    //Mta初始化方法
    private const string MtaManagerInitFunc = "InitMtaSdk";

    /// <summary>
    /// Order: start the stat service with the app key, then run the Java-side init, then set the
    /// user id, debug flag, channel and send strategy.
    /// </summary>
    public static void Init(string AppKey, string channel, bool debugEanble)
    {
        MTA.MtaService.StartStatServiceWithAppKey(AppKey);

        // The class handle is needed for only this one call, so it is disposed right after.
        using (AndroidJavaClass managerClass = new AndroidJavaClass("com.callalio.unityproject.MtaManagerHolder"))
            managerClass.CallStatic(MtaManagerInitFunc, Unity2Android.UnityPlayerActive);

        string userId = MtaService.GetMid();

        // The device mid becomes the custom user id. JillionSdkManager.Init reads the same mid.
        MtaService.SetCustomUserId(userId);
        Debug.Log("设备mid： " + userId);

        MtaService.SetDebugEnable(debugEanble);
        MtaService.SetInstallChannel(channel);


        //立即发送模式
        MtaService.SetStatSendStrategy(MtaService.MTAStatReportStrategy.MTA_STAT_INSTANT);

    }

    /// <summary>
    /// 用于类似 Activity 的页面统计 ，需要与 TrackEndPage 配对使用
    /// </summary>
    /// <param name="pageName">页面的唯一标识符（一旦确定，请不要修改，否则会与之前的统计数据匹配失败）</param>
    public static void TrackBeginPage(string pageName)
    {
        //添加新页面（隐式添加）
        MTA.MtaService.TrackBeginPage(pageName);
    }

    /// <summary>
    /// Must use the same pageName as the matching TrackBeginPage.
    /// </summary>
    public static void TrackEndPage(string pageName)
    {
        //页面退出
        MTA.MtaService.TrackEndPage(pageName);
    }

    /// <summary>
    /// 用于自定义事件跟踪（比如常见的计数事件）
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomKVEvent(string event_id,System.Collections.Generic.Dictionary<string,string> dict)
    {
        MTA.MtaService.TrackCustomKVEvent(event_id, dict);
    }

    /// <summary>
    /// 用于自定义事件跟踪 （比如统计一个关卡的游戏时长）,需要与 TrackCustomEndKVEvent 配对使用
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomBeginKVEvent(string event_id, System.Collections.Generic.Dictionary<string, string> dict)
    {
        MTA.MtaService.TrackCustomBeginKVEvent(event_id, dict);
    }

    /// <summary>
    /// 用于自定义事件跟踪 （比如统计一个关卡的游戏时长）,需要与 TrackCustomBeginKVEvent 配对使用
    /// </summary>
    /// <param name="event_id">事件 ID（ 在wit网站中申请）</param>
    /// <param name="dict">事件包含的属性 </param>
    public static void TrackCustomEndKVEvent(string event_id, System.Collections.Generic.Dictionary<string, string> dict)
    {
        MTA.MtaService.TrackCustomEndKVEvent(event_id, dict);
    }

    /// <summary>
    /// 获取扩展属性
    /// </summary>
    /// <param name="key">属性字段</param>
    /// <returns>属性值</returns>
    public static string GetCustomProperty(string key)
    {
        return MtaService.GetCustomProperty(key);
    }

    /// <summary>
    /// Measures only one host, port 80.
    /// </summary>
    public static void PingTestSpeed()
    {
        System.Collections.Generic.Dictionary<string, int> testUrlIps = new System.Collections.Generic.Dictionary<string, int>();
        testUrlIps.Add("www.qq.com", 80);
        MTA.MtaService.TestSpeed(testUrlIps);
    }
}
