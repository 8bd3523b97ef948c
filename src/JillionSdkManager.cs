/*
 * Forwards analytics events from Unity to a Java class through JNI, with one static Java method
 * per event kind, named by the constants below. Init must run first, because it creates the shared
 * jillionManagerClass handle that every other method calls through; any earlier call throws
 * NullReferenceException. Init also passes the device mid read from MtaService as the custom user
 * ID. Custom events turn their C# dictionary into a java.util.Properties object before crossing to
 * Java.
 */
using System;
using UnityEngine;

public class JillionSdkManager
{
    /// <summary>
    /// Null until Init runs. One handle is then shared by all calls and is not released anywhere
    /// here.
    /// </summary>
    private static AndroidJavaClass jillionManagerClass;

    //JillionSdk初始化方法
    private const string JillionInitFunc = "InitJillionSdk";
    //设置用户ID
    private const string JillionSetUserIdFunc = "SetCustomUserId";
    //用户进入活跃状态SDK初始化方法
    private const string JillionActiveStartFunc = "ActiveStart";
    //用户进入非活跃状态SDK初始化方法
    private const string JillionActiveEndFunc = "ActiveEnd";
    //用户先即注册
    private const string JillionSetRegisterFunc = "SetRegister";
    //用户支付
    private const string JillionSetPurchaseFunc = "SetPurchase";
    //用户等级更新
    private const string JillionSetUpdataLevelFunc = "SetUpdataLevel";
    //自定义事件
    private const string JillionTrackCustomKVEventFunc = "TrackCustomKVEvent";

    public static void Init(int appKey, string appName, string channel)
    {
        jillionManagerClass = new AndroidJavaClass("com.callalio.unityproject.TTJillionManagerHolder");
        //调用JillionManager初始化方法
        jillionManagerClass.CallStatic(JillionInitFunc, Unity2Android.UnityPlayerActive, appKey, appName, channel);
        //获取设备的Mid
        jillionManagerClass.CallStatic(JillionSetUserIdFunc, MTA.MtaService.GetMid());
    }

    /// <summary>
    /// 用户进入活跃状态
    /// </summary>
    public static void ActiveStart()
    {
        // ActiveStart and ActiveEnd send the current Unity activity with the call. ShareAd calls
        // them when focus is gained and lost.
        jillionManagerClass.CallStatic(JillionActiveStartFunc, Unity2Android.UnityPlayerActive);

    }

    /// <summary>
    /// 用户进入非活跃状态
    /// </summary>
    public static void ActiveEnd()
    {
        jillionManagerClass.CallStatic(JillionActiveEndFunc, Unity2Android.UnityPlayerActive);
    }

    /// <summary>
    /// 监控查看用户的注册情况
    /// </summary>
    /// <param name="method">登录的方式(微信,可自行填写,String)</param>
    /// <param name="is_success">是否登录成功(TRUE或者FALSE)</param>
    public static void SetRegister(string method, bool is_success)
    {
        jillionManagerClass.CallStatic(JillionSetRegisterFunc, method, is_success);
    }

    /// <summary>
    /// 用户支付行为
    /// </summary>
    /// <param name="content_type">支付类型</param>
    /// <param name="content_name">支付名称</param>
    /// <param name="content_id">支付ID</param>
    /// <param name="content_num">支付次数</param>
    /// <param name="payment_channel">支付渠道</param>
    /// <param name="currency">支付币种</param>
    /// <param name="is_success">支付状态</param>
    /// <param name="currenc_amount">支付金额</param>
    public static void SetPurchase(string content_type, string content_name, string content_id, int content_num,
                                    string payment_channel, string currency, bool is_success, int currenc_amount)
    {
        // Arguments reach Java in exactly this order, so the Java method's parameter list must
        // match it. content_num and currenc_amount cross as Java ints.
        jillionManagerClass.CallStatic(JillionSetPurchaseFunc, content_type, content_name, content_id, content_num,
                                        payment_channel, currency, is_success, currenc_amount);
    }

    /// <summary>
    /// 监控用户游戏副本等级
    /// </summary>
    /// <param name="level">用户当前等级</param>
    public static void SetUpdateLevel(int level)
    {
        jillionManagerClass.CallStatic(JillionSetUpdataLevelFunc, level);
    }

    /// <summary>
    /// 用来做自定义事件统计
    /// </summary>
    /// <param name="event_id">自定义事件ID，需要和在后台申请的事件名称对应（4-128个字符），可包含字母、下划线和数字</param>
    /// <param name="dict">自定义字典</param>
    public static void TrackCustomKVEvent(string event_id, System.Collections.Generic.Dictionary<string, string> dict)
    {
        jillionManagerClass.CallStatic(JillionTrackCustomKVEventFunc, event_id, DictToJavaProperties(dict));
    }

    /// <summary>
    /// Builds a java.util.Properties by calling setProperty through raw JNI once for each pair. A
    /// null dict throws at the foreach, and an empty one yields an empty Properties.
    /// </summary>
    private static AndroidJavaObject DictToJavaProperties(System.Collections.Generic.Dictionary<string, string> dict)
    {
        //创建Properties对象
        AndroidJavaObject properties = new AndroidJavaObject("java.util.Properties");
        //获取Properties对象setProperty方法
        IntPtr MethodPut = AndroidJNIHelper.GetMethodID(properties.GetRawClass(), "setProperty",
            "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Object;");
        // One argument array is reused for every pair, and CreateJNIArgArray converts it again on
        // each call.
        object[] invokeParams = new object[2];
        //遍历传入的字段
        foreach (var pair in dict)
        {
            // Each key and value becomes a Java String whose wrapper is disposed after setProperty
            // returns. The Properties object keeps its own references to them.
            using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", pair.Key))
            using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", pair.Value))
            {
                invokeParams[0] = k;
                invokeParams[1] = v;
                AndroidJNI.CallObjectMethod(properties.GetRawObject(), MethodPut, AndroidJNIHelper.CreateJNIArgArray(invokeParams));
            }
        }
        // The caller gets the Properties wrapper, which TrackCustomKVEvent passes straight into
        // its Java call.
        return properties;
    }
}
