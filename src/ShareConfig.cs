using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Settings asset loaded from Resources. It holds the SDK keys and the per-channel ad code ids.
/// </summary>
public class ShareConfig : ScriptableObject
{
    private const string configPath = "SharaConfig";

    private const string AndroidConfigName = "AndroidConfig";

    private const string IosConfigName = "IosConfig";

    private static ShareConfig _instance;

    /// <summary>
    /// Loads Resources/SharaConfig/AndroidConfig on first access. If the asset is missing this
    /// returns null, and the load is retried on every access.
    /// </summary>
    public static ShareConfig Instance
    {
        get
        {
            //检测当前实例是否存在
            if (_instance == null)
            {
                //实例不存在时
                _instance = Resources.Load<ShareConfig>(configPath + "/" + AndroidConfigName);
            }
            return _instance;
        }
    }

    /// <summary>
    /// 是否打印调试
    /// </summary>
    public bool DebugEnable = true;

    /// <summary>
    /// MtaAppKey
    /// </summary>
    public string Mta_Appkey = "";

    /// <summary>
    /// JillionAppKey
    /// </summary>
    public string Jillion_AppKey = "";

    /// <summary>
    /// JillionAppName
    /// </summary>
    public string Jillion_AppName = "";

    /// <summary>
    /// Pangolin Appkey
    /// </summary>
    public string Pangolin_AppKey = "";

    /// <summary>
    /// Pangolin AppName
    /// </summary>
    public string Pangolin_AppName = "";

    /// <summary>
    /// 渠道
    /// </summary>
    public List<Channel> channels = new List<Channel>();

    /// <summary>
    /// 当前选中渠道
    /// </summary>
    public Channel CurrentChannel
    {
        // An empty list gives a new, unsaved Channel with empty code ids. Otherwise the first
        // selected channel is used, or the first entry when none is selected.
        get
        {
            if (channels.Count == 0)
                return new Channel();
            var channel = channels.Find(item => item.Selected);
            if (channel == null)
            {
                channel = channels[0];
            }
            return channel;
        }
    }
}
[Serializable]
public class Channel
{
    /// <summary>
    /// Marks the channel CurrentChannel returns. Only the first selected one counts.
    /// </summary>
    public bool Selected = false;
    /// <summary>
    /// 渠道名字
    /// </summary>
    public string ChannelName = "";
    /// <summary>
    /// BannereCodeId
    /// </summary>
    public string BannerCodeId = "";
    /// <summary>
    /// 插屏广告 CodeId
    /// </summary>
    public string InteractionAdCodeId = "";
    /// <summary>
    /// 开屏广告 CodeId
    /// </summary>
    public string SplashAdCodeId = "";
    /// <summary>
    /// 激励广告 CodeId
    /// </summary>
    public string RewardAdCodeId = "";

}
