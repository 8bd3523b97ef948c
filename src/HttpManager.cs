/*
 * Wraps the game's HTTP calls. Each POST resolves its URL through NetConfig, sends the headers
 * built below, and passes a parsed data dictionary to the caller's callback. Login also stores the
 * returned uid in GameData, and later requests send it as a header. Image and audio downloads pass
 * straight through to NetRequestUtil.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class NetApi
{
    public const string Login="Login";
    public const string Draw = "Draw";
    public const string Idiomsinfo = "Idiomsinfo";
    public const string Answer = "Answer";
    public const string Statusconfig = "Statusconfig";
    public const string Frequencytime = "Frequencytime";
    public const string Award = "Award";
    public const string Share = "Share";
    public const string Withdraw = "Withdraw";

    //配置接口链接的图片地址
    public const string StageUrl = "StageUrl";
    public const string SubMemberDtUrl = "SubMemberDtUrl";
}

public static class HttpManager
{
    private static string key = "YOUR_AES_KEY_HERE";
    private static string iv = "YOUR_AES_IV_HERE";
    /// <summary>
    /// Milliseconds since 1970-01-01: ticks are 100 ns, so dividing by 10000 gives ms. Both ends
    /// are local times, and the value also feeds the sign header.
    /// </summary>
    static public long timer
    {
        get
        {
            System.DateTime startTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
            return (System.DateTime.Now - startTime).Ticks / 10000;
        }
    }

    /// <summary>
    /// Builds a new dictionary on each read, so Login can add token without it reaching other
    /// requests. sign is the AES encryption of time=&lt;current ms&gt;, and an empty uid is sent as
    /// no uid.
    /// </summary>
    private static Dictionary<string, string> headers
    {
        get => new Dictionary<string, string>() {
            ["gameid"] = GameData.GameId,
            ["sign"] = AesTool.AESEncrypt($"time={timer}", key, iv),
            ["uid"] =  GameData.Uid == string.Empty?"no uid":GameData.Uid
        };
    }


    /// <summary>
    /// Only code and error are read through JsonUtility, and code 200 is the only success value the
    /// callers check.
    /// </summary>
    public class Response
    {
        public int code = 0;
        public string error = "";
    }

    public static void Login(Action<bool> callBack = null)
    {
        var url = NetConfig.GetApiUrl(NetApi.Login);
        // With no URL configured, the method returns without invoking callBack.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        
        
        var requestHeaders = headers;
        requestHeaders["token"] = GameData.deviceId;
        MonoBehaviourSingleton<NetRequestUtil>.Instance.Post(url, null, request=>
        {
                     
            var response = JsonUtility.FromJson<Response>(request.downloadHandler.text);
            
            if (response.code == 200)
            {
                var obj = MiniJSON.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
                GameData.Uid = ((Dictionary<string, object>)obj["data"])["uid"].ToString();
            }
            // Reports success only for code 200; the uid is stored before the callback runs.
            callBack?.Invoke(response.code == 200);

        },requestHeaders);
    }


    public static void PostRequestByApi(string apiName, WWWForm form, Action<Dictionary<string, object>> callBack = null)
    {
        var url = NetConfig.GetApiUrl(apiName);
        
            
        // An unknown API name yields an empty URL, and the callback is then never called.
        if (url == string.Empty)
        {
            return;
        }
        
        MonoBehaviourSingleton<NetRequestUtil>.Instance.Post(url, form, request=>
        {
            Dictionary<string, object> responseData = null;
            var response = JsonUtility.FromJson<Response>(request.downloadHandler.text);
            // On 200 the callback gets the data object, or an empty dictionary if data is null or
            // not an object; any other code passes null.
            if (response.code == 200)
            {
                responseData = (MiniJSON.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>)["data"] as Dictionary<string, object>;
                responseData = (responseData==null?new Dictionary<string, object>():responseData);
            }
        
            Debug.Log($"请求返回内容：{request.downloadHandler.text}");
            callBack?.Invoke(responseData);
            
        },headers);
    }

    
    
    public static void PostRequestByUrl(string url, WWWForm form, Action<Dictionary<string, object>> callBack = null)
    {
        if (url == string.Empty)
        {
            return;
        }
        

        MonoBehaviourSingleton<NetRequestUtil>.Instance.Post(url, form, request=>
        {
            Dictionary<string, object> responseData = null;
            
            var response = JsonUtility.FromJson<Response>(request.downloadHandler.text);
            // Unlike PostRequestByApi, a data value that isn't an object passes null here, and the
            // body is logged only on success.
            if (response.code == 200)
            {
                Debug.Log(request.downloadHandler.text);
                responseData = MiniJSON.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
                responseData = responseData["data"] as Dictionary<string, object>;
            }
            
            callBack?.Invoke(responseData);
        },headers);

    }

    /// <summary>
    /// The image is activated only after its texture has arrived.
    /// </summary>
    public static void LoadWebImage(string url, RawImage image)
    {
        
        
        MonoBehaviourSingleton<NetRequestUtil>.Instance.GetTexture(url,texture2d =>
        {
            image.texture = texture2d;
            image.gameObject.SetActive(true);
        });

    }
    
    public static void LoadWebImage(string url, Action<Texture2D> completed)
    {
        
        
        MonoBehaviourSingleton<NetRequestUtil>.Instance.GetTexture(url,completed);

    }
    
    public static void LoadWebAudio(string url,Action<AudioClip> completed=null,AudioType type =AudioType.MPEG)
    {
        MonoBehaviourSingleton<NetRequestUtil>.Instance.GetAudioClip(url,completed,type);
    }

}
