// Stand-in for the Java side of the Android plugin (UnityPlayer, Pangolin ad SDK, Jillion and MTA holders, java.util.Properties, java.lang.String), under the Java names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        /// <summary>
        /// In Unity this field holds the running Android Activity; here it is a bare object, which
        /// the holder methods below accept and ignore.
        /// </summary>
        public static object currentActivity = new object();
    }
}

namespace java.lang
{
    public class String
    {
        readonly string s;
        public String(string s) => this.s = s;
        public override string ToString() => s;
    }
}

namespace java.util
{
    public class Properties
    {
        readonly Dictionary<string, string> d = new();
        public object setProperty(object key, object value)
        {
            d.TryGetValue(key.ToString(), out var old);
            d[key.ToString()] = value?.ToString();
            return old;
        }
        public override string ToString() => MTA.MtaService.D(d);
    }
}

namespace com.callalio.unityproject
{
    class AdRunner : MonoBehaviour
    {
        class Ad { public readonly Queue<(float wait, Action act)> q = new(); public float due; public int frame; }
        static readonly Ad[] ads = { new(), new(), new(), new() };
        static AdRunner runner;

        internal static void Log(string tag, string m, params object[] v) => Debug.Log($"[{tag}] {m} {string.Join(" ", v.Select(x => x ?? "null"))}".TrimEnd());

        internal static void Post(int ad, float wait, Action a)
        {
            if (runner == null)
            {
                var go = new GameObject("[AndroidPlugin]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<AdRunner>();
            }
            var x = ads[ad];
            if (x.q.Count == 0) { x.due = Time.time + wait; x.frame = Time.frameCount; }
            x.q.Enqueue((wait, a));
        }

        /// <summary>
        /// Replays queued SDK callbacks on the main thread, at most one per ad slot per frame and
        /// never in the frame it was posted; each callback's wait counts from when the one before
        /// it ran. LoadSplashAd's three posts thus run like this: load completed one frame later,
        /// show the frame after that, time over about 1 s after show.
        /// </summary>
        void Update()
        {
            foreach (var x in ads)
                if (x.q.Count > 0 && Time.frameCount > x.frame && Time.time >= x.due)
                {
                    var a = x.q.Dequeue().act;
                    x.frame = Time.frameCount;
                    if (x.q.Count > 0) x.due = Time.time + x.q.Peek().wait;
                    a();
                }
        }
    }

    public class TTAdManagerHolder
    {
        public static void InitTTAdSdk(object activity, string appKey, string appName, bool debug) => AdRunner.Log("Pangolin", "InitTTAdSdk", appKey, appName, debug);
    }

    public class MtaManagerHolder
    {
        public static void InitMtaSdk(object activity) => AdRunner.Log("MTA", "InitMtaSdk");
    }

    public class PangolinManager
    {
        const int Splash = 0, Reward = 1, Banner = 2, Inter = 3;
        static readonly PangolinManager instance = new();
        AndroidJavaProxy reward, banner, inter;
        bool bannerShown;

        public static PangolinManager getInstance() => instance;

        static void L(string m, params object[] v) => AdRunner.Log("Pangolin", m, v);
        static void Say(int ad, float wait, AndroidJavaProxy p, string m, params object[] a) => AdRunner.Post(ad, wait, () => p.Invoke(m, a));
        static bool Failed(int ad, AndroidJavaProxy p)
        {
            // With ADS_FAIL set to 1, every load reports onError(-1, "no ad") instead of a loaded
            // ad; this stub never contacts an ad network.
            if (Environment.GetEnvironmentVariable("ADS_FAIL") != "1") return false;
            Say(ad, 0, p, "onError", -1, "no ad");
            return true;
        }

        public void InitPangolinManager(object activity) => L("InitPangolinManager");

        public void LoadSplashAd(string codeId, int timeOut, AndroidJavaProxy h)
        {
            L("LoadSplashAd", codeId, timeOut);
            if (Failed(Splash, h)) return;
            Say(Splash, 0, h, "onVideoLoadCompleted");
            Say(Splash, 0, h, "onVideoShow");
            Say(Splash, 1, h, "onViewTimeOver");
        }

        public void LoadRewardAd(string codeId, int orientation, AndroidJavaProxy h)
        {
            L("LoadRewardAd", codeId, orientation);
            if (!Failed(Reward, h)) AdRunner.Post(Reward, 0, () => { reward = h; h.Invoke("onVideoLoadCompleted", new object[0]); });
        }

        public void ShowRewardAd()
        {
            var h = reward;
            reward = null;
            L("ShowRewardAd", h == null ? "(none loaded)" : "");
            if (h == null) return;
            Say(Reward, 0, h, "onVideoShow");
            Say(Reward, 0, h, "onVideoComplete");
            Say(Reward, 0, h, "onVideoRewardVerify", true);
            Say(Reward, 0, h, "onClose");
        }

        public void LoadExpressBannerAd(string codeId, int width, int height, AndroidJavaProxy h)
        {
            L("LoadExpressBannerAd", codeId, width, height);
            if (Failed(Banner, h)) return;
            AdRunner.Post(Banner, 0, () => { banner = h; h.Invoke("onLoadCompleted", new object[0]); });
            Say(Banner, 0, h, "onRenderSize", (float)width, (float)height);
        }

        public void ShowExpressBannerAd()
        {
            L("ShowExpressBannerAd");
            if (banner == null) return;
            bannerShown = true;
            Say(Banner, 0, banner, "onAdShow");
        }

        public void CloseExpressBannerAd()
        {
            L("CloseExpressBannerAd");
            if (!bannerShown) return;
            bannerShown = false;
            Say(Banner, 0, banner, "onAdClose");
        }

        public void LoadExpressInteractionAd(string codeId, int width, int height, AndroidJavaProxy h)
        {
            L("LoadExpressInteractionAd", codeId, width, height);
            if (!Failed(Inter, h)) AdRunner.Post(Inter, 0, () => { inter = h; h.Invoke("onLoadCompleted", new object[0]); });
        }

        public void ShowExpressInteractionAd()
        {
            L("ShowExpressInteractionAd");
            if (inter != null) Say(Inter, 0, inter, "onAdShow");
        }
    }

    public class TTJillionManagerHolder
    {
        static void L(string m, params object[] v) => AdRunner.Log("Jillion", m, v);
        public static void InitJillionSdk(object activity, int appKey, string appName, string channel) => L("InitJillionSdk", appKey, appName, channel);
        public static void SetCustomUserId(string id) => L("SetCustomUserId", id);
        public static void ActiveStart(object activity) => L("ActiveStart");
        public static void ActiveEnd(object activity) => L("ActiveEnd");
        public static void SetRegister(string method, bool is_success) => L("SetRegister", method, is_success);
        public static void SetPurchase(string content_type, string content_name, string content_id, int content_num,
            string payment_channel, string currency, bool is_success, int currenc_amount) =>
            L("SetPurchase", content_type, content_name, content_id, content_num, payment_channel, currency, is_success, currenc_amount);
        public static void SetUpdataLevel(int level) => L("SetUpdataLevel", level);
        public static void TrackCustomKVEvent(string event_id, object properties) => L("TrackCustomKVEvent", event_id, properties);
    }
}
