// Stand-in for the MTA analytics SDK (MTA.MtaService, MTA.Mid): logs each call, gives a stable device mid.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace MTA.Mid
{
    public static class MidService
    {
        public static string GetMid() => System.Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier)));
    }
}

namespace MTA
{
    public static class MtaService
    {
        public enum MTAStatReportStrategy { MTA_STAT_INSTANT }

        internal static string D<V>(IEnumerable<KeyValuePair<string, V>> d) => d == null ? "null" : "{" + string.Join(", ", d.Select(p => p.Key + "=" + p.Value)) + "}";
        static void L(string m, object v) => Debug.Log($"[MTA] {m} {v}");

        /// <summary>
        /// Each call here only writes a Unity log line. The MTA SDK would start its statistics
        /// service, set the user and channel, and send each page and event it is given to its own
        /// servers.
        /// </summary>
        public static void StartStatServiceWithAppKey(string appKey) => L("StartStatServiceWithAppKey", appKey);
        public static string GetMid() { var m = Mid.MidService.GetMid(); L("GetMid", m); return m; }
        public static void SetCustomUserId(string id) => L("SetCustomUserId", id);
        public static void SetDebugEnable(bool on) => L("SetDebugEnable", on);
        public static void SetInstallChannel(string channel) => L("SetInstallChannel", channel);
        public static void SetStatSendStrategy(MTAStatReportStrategy s) => L("SetStatSendStrategy", s);
        public static void TrackBeginPage(string page) => L("TrackBeginPage", page);
        public static void TrackEndPage(string page) => L("TrackEndPage", page);
        public static void TrackCustomKVEvent(string id, Dictionary<string, string> d) => L("TrackCustomKVEvent", id + " " + D(d));
        public static void TrackCustomBeginKVEvent(string id, Dictionary<string, string> d) => L("TrackCustomBeginKVEvent", id + " " + D(d));
        public static void TrackCustomEndKVEvent(string id, Dictionary<string, string> d) => L("TrackCustomEndKVEvent", id + " " + D(d));
        public static string GetCustomProperty(string key) { L("GetCustomProperty", key); return null; }
        public static void TestSpeed(Dictionary<string, int> hosts) => L("TestSpeed", D(hosts));
    }
}
