// Stand-in for the game's HTTP server: signed API routes computed from per-player state, and blank media, on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0])
            : int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var p) ? p : 8080;
        new Server(Path.Combine(AppContext.BaseDirectory, "data.json")).Start(port);
        Console.WriteLine($"GameServer on http://127.0.0.1:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }
}

public class AwardRecord { public int Id, Level; public string Name, Type; }
public class RedBag { public int Id; public double Money; }

public class PlayerState
{
    public string Uid, Token;
    public int GateNumber = 1, Frequency, MemberLevel = 1, BuildLevel = 1, MemberSubLevel = 1, SexRw = 2, FreeTipNums, RegisterRedbag;
    public long ReplyPowerTime;
    public double MoneyTotal;
    public int NextRecordId = 100, NextBagId = 1;
    public List<AwardRecord> AwardRecords = new(), AppliedRecords = new();
    public List<RedBag> RedBags = new();
}

public class Server
{
    class Entry { public string Name; public int Level, Step; }
    static readonly string[] Kinds = { "member_level", "build_level", "member_sub_level" };
    static readonly string[] NextKeys = { "memberNextLevel", "buildNextLevel", "memberSubNextLevel" };
    static readonly string[] Routes = { "login", "statusconfig", "draw", "idiomsinfo", "answer", "frequencytime", "award", "share", "withdraw" };
    static readonly JsonSerializerOptions Opt = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly JsonNode data;
    readonly Dictionary<string, List<Entry>> cfg = new();
    readonly List<JsonNode> songs;
    readonly string mediaDir;
    readonly byte[] key = new byte[16], iv;
    readonly Dictionary<string, string> tokens = new();
    int lastUid = 1000;
    HttpListener listener;

    public ConcurrentDictionary<string, PlayerState> Players = new();
    public Func<long> Now = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    // Tests set this to make the server refuse a route, as a failing server answers.
    public Func<string, bool> Refuse;

    public Server(string dataPath)
    {
        data = JsonNode.Parse(File.ReadAllText(dataPath));
        mediaDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), "media");
        foreach (var k in Kinds)
            cfg[k] = data[k].AsArray().Select(n => new Entry { Name = (string)n["name"], Level = (int)n["level"], Step = (int)n["step"] }).ToList();
        songs = data["songs"].AsArray().ToList();
        var kb = Encoding.UTF8.GetBytes((string)data["sign_key"]);
        Array.Copy(kb, key, Math.Min(16, kb.Length));
        iv = Encoding.UTF8.GetBytes((string)data["sign_iv"]);
    }

    int I(string k) => (int)data[k];
    double D(string k) => (double)data[k];
    static double M(double v) => Math.Round(v, 2);

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Loop();
    }

    public void Stop()
    {
        listener?.Stop();
        listener?.Close();
    }

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext c;
            try { c = await listener.GetContextAsync(); } catch { return; }
            _ = Task.Run(() => Handle(c));
        }
    }

    void Handle(HttpListenerContext c)
    {
        var rq = c.Request;
        var path = rq.Url.AbsolutePath;
        var body = "";
        if (rq.HasEntityBody) using (var r = new StreamReader(rq.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
        var uid = rq.Headers["uid"];
        Console.WriteLine($"{rq.HttpMethod} {path} uid={uid ?? "-"} form={body}");
        try
        {
            if (rq.HttpMethod == "GET")
            {
                var file = Media(path);
                if (file == null) Send(c, 404, null, null);
                else Send(c, 200, file.EndsWith(".mp3") ? "audio/mpeg" : file.EndsWith(".png") ? "image/png" : "image/gif",
                    File.ReadAllBytes(Path.Combine(mediaDir, file)));
                return;
            }
            var route = path.StartsWith("/api/") ? path.Substring(5) : null;
            if (rq.HttpMethod != "POST" || !Routes.Contains(route)) { Send(c, 404, null, null); return; }
            var reply = Api(route, rq, uid, HttpUtility.ParseQueryString(body));
            Send(c, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, Opt)));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            try { Send(c, 500, null, null); } catch { }
        }
    }

    static void Send(HttpListenerContext c, int status, string type, byte[] b)
    {
        b ??= Array.Empty<byte>();
        c.Response.StatusCode = status;
        if (type != null) c.Response.ContentType = type;
        c.Response.ContentLength64 = b.Length;
        c.Response.OutputStream.Write(b);
        c.Response.Close();
    }

    static readonly (string re, string kind, string file)[] MediaRoutes =
    {
        (@"^/upload/song/\d+\.mp3$", null, "song.mp3"), (@"^/upload/pic/\d+\.png$", null, "blank.png"),
        (@"^/upload/stage/(\d+)\.png$", "build_level", "blank.png"), (@"^/upload/td_dt/(\d+)\.png$", "member_sub_level", "blank.png"),
        (@"^/upload/cgxyx/td/(\d+)\.gif$", "member_sub_level", "anim.gif"), (@"^/upload/cgxyx/[12]/(\d+)\.gif$", "member_level", "anim.gif"),
        (@"^/upload/3\.gif$", null, "anim.gif"),
    };

    string Media(string path)
    {
        foreach (var (re, kind, file) in MediaRoutes)
        {
            var m = Regex.Match(path, re);
            if (m.Success) return kind == null || cfg[kind].Any(e => e.Level.ToString() == m.Groups[1].Value) ? file : null;
        }
        return null;
    }

    static Dictionary<string, object> Ok(Dictionary<string, object> d) => new() { ["code"] = 200, ["data"] = d };
    static Dictionary<string, object> Err(int code, string why) => new() { ["code"] = code, ["error"] = why };

    bool SignOk(string sign)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var text = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(sign), iv));
            return Regex.IsMatch(text, @"^time=\d+$");
        }
        catch { return false; }
    }

    Dictionary<string, object> Api(string route, HttpListenerRequest rq, string uid, NameValueCollection f)
    {
        if (!SignOk(rq.Headers["sign"])) return Err(401, "bad sign");
        if (Refuse?.Invoke(route) == true) return Err(500, "refused");
        if (rq.Headers["gameid"] != (string)data["game_id"]) return Err(401, "bad gameid");
        if (route == "login") return Login(rq.Headers["token"]);
        if (uid == null || !Players.TryGetValue(uid, out var p)) return Err(403, "unknown uid");
        lock (p)
        {
            Regen(p);
            return route switch
            {
                "statusconfig" => Ok(StatusConfig()),
                "draw" => Ok(Draw(p)),
                "idiomsinfo" => Ok(Questions(p, rq.Headers["Host"])),
                "answer" => Answer(p, f),
                "frequencytime" => Ok(new() { ["frequency"] = p.Frequency, ["reply_power_time"] = p.ReplyPowerTime }),
                "award" => Award(p, f),
                "share" => Share(p, f),
                _ => Withdraw(p, f),
            };
        }
    }

    Dictionary<string, object> Login(string token)
    {
        if (string.IsNullOrEmpty(token)) return Err(400, "no token");
        string uid;
        lock (tokens)
        {
            if (!tokens.TryGetValue(token, out uid))
            {
                tokens[token] = uid = (++lastUid).ToString();
                Players[uid] = new PlayerState { Uid = uid, Token = token, Frequency = I("reply_power_max"), FreeTipNums = I("free_tip_nums") };
            }
        }
        return Ok(new() { ["uid"] = uid });
    }

    void Regen(PlayerState p)
    {
        long period = I("reply_physical_power") * 60L, now = Now();
        while (p.Frequency < I("reply_power_max") && now - p.ReplyPowerTime >= period)
        {
            p.Frequency++;
            p.ReplyPowerTime += period;
        }
    }

    static Dictionary<string, object> V(object v) => new() { ["value"] = v };

    Dictionary<string, object> StatusConfig() => new()
    {
        ["build_level"] = V(data["build_level"].ToJsonString(Opt)),
        ["member_level"] = V(data["member_level"].ToJsonString(Opt)),
        ["member_sub_level"] = V(data["member_sub_level"].ToJsonString(Opt)),
        ["reply_physical_power"] = V(data["reply_physical_power"].ToJsonString()),
        ["reply_power_max"] = V(data["reply_power_max"].ToJsonString()),
        ["money_draw"] = V(data["money_draw"].ToJsonString()),
        ["weixin_id"] = V((string)data["weixin_id"]),
        ["person_discourse"] = V(data["person_discourse"].ToJsonString(Opt)),
    };

    static ref int Lv(PlayerState p, string kind)
    {
        if (kind == Kinds[0]) return ref p.MemberLevel;
        if (kind == Kinds[1]) return ref p.BuildLevel;
        return ref p.MemberSubLevel;
    }

    string Name(string kind, int level) => cfg[kind].FirstOrDefault(e => e.Level == level)?.Name ?? "";

    static Dictionary<string, object> Rec(AwardRecord r, bool pending)
    {
        var d = new Dictionary<string, object> { ["id"] = r.Id, ["award_level"] = r.Level, ["award_name"] = r.Name, ["award_type"] = r.Type };
        if (pending) d["award_money"] = 0;
        return d;
    }

    Dictionary<string, object> Common(PlayerState p)
    {
        int passed = p.GateNumber - 1, every = I("redbag_every");
        var d = new Dictionary<string, object>
        {
            ["frequency"] = p.Frequency,
            ["reply_power_time"] = p.ReplyPowerTime,
            ["gate_number"] = p.GateNumber,
            ["money_total"] = M(p.MoneyTotal),
            ["awardRecord"] = p.AwardRecords.Select(r => Rec(r, true)).ToList(),
            ["free_tip_nums"] = p.FreeTipNums,
            ["nextredbagn"] = every - passed % every,
        };
        Entry best = null;
        for (int i = 0; i < 3; i++)
        {
            int lv = Lv(p, Kinds[i]);
            foreach (var e in cfg[Kinds[i]])
                if (e.Level > lv && e.Step > passed && (best == null || e.Step < best.Step)) best = e;
            var n = cfg[Kinds[i]].FirstOrDefault(e => e.Level == lv + 1);
            if (n != null)
                d[NextKeys[i]] = new Dictionary<string, object> { ["name"] = n.Name, ["level"] = n.Level, ["step"] = n.Step, ["upgradeStep"] = Math.Max(0, n.Step - passed) };
        }
        d["nextstep"] = best == null ? 999 : best.Step - passed;
        d["minKey"] = best == null ? "" : "获得" + best.Name;
        return d;
    }

    Dictionary<string, object> Draw(PlayerState p)
    {
        var d = Common(p);
        d["register_redbag"] = p.RegisterRedbag;
        d["memberLevel"] = p.MemberLevel;
        d["memberLevelname"] = Name(Kinds[0], p.MemberLevel);
        d["buildLevel"] = p.BuildLevel;
        d["buildLevelname"] = Name(Kinds[1], p.BuildLevel);
        d["memberSubLevel"] = p.MemberSubLevel;
        d["memberSubLevelname"] = Name(Kinds[2], p.MemberSubLevel);
        d["awardRecordDraw"] = p.AppliedRecords.Select(r => Rec(r, false)).ToList();
        d["sex_rw"] = p.SexRw;
        return d;
    }

    Dictionary<string, object> Questions(PlayerState p, string host)
    {
        var list = new List<object>();
        for (int l = p.GateNumber; l < p.GateNumber + 3; l++)
        {
            int k = (l - 1) % songs.Count, next = 1;
            var s = songs[k];
            var opt = new Dictionary<string, object>();
            for (int i = 0; i < 4; i++)
            {
                var o = i == l % 4 ? s : songs[(k + next++) % songs.Count];
                opt[i.ToString()] = new Dictionary<string, object> { ["id"] = (int)o["id"], ["title"] = (string)o["title"] };
            }
            list.Add(new Dictionary<string, object>
            {
                ["id"] = (int)s["id"], ["number"] = l, ["music_time"] = 30,
                ["audio"] = $"http://{host}/upload/song/{s["id"]}.mp3",
                ["picture"] = $"http://{host}/upload/pic/{s["id"]}.png",
                ["singer"] = (string)s["singer"], ["title"] = (string)s["title"], ["option"] = opt,
            });
        }
        return new() { ["question"] = list, ["gate_number"] = p.GateNumber };
    }

    Dictionary<string, object> Answer(PlayerState p, NameValueCollection f)
    {
        if (!int.TryParse(f["id"], out var id) || !int.TryParse(f["aswer_id"], out var answer)) return Err(400, "bad answer form");
        double money = 0;
        int bag = 0;
        if (id == answer)
        {
            int passed = ++p.GateNumber - 1;
            if (passed % I("redbag_every") == 0)
            {
                var b = new RedBag { Id = p.NextBagId++, Money = M(D("redbag_money")) };
                p.RedBags.Add(b);
                (money, bag) = (b.Money, b.Id);
            }
            foreach (var k in Kinds)
                foreach (var e in cfg[k])
                    if (e.Step == passed && e.Level > Lv(p, k) && !p.AwardRecords.Any(r => r.Type == k && r.Level == e.Level))
                        p.AwardRecords.Add(new AwardRecord { Id = p.NextRecordId++, Level = e.Level, Name = e.Name, Type = k });
        }
        else if (p.Frequency > 0)
        {
            if (p.Frequency >= I("reply_power_max")) p.ReplyPowerTime = Now();
            p.Frequency--;
        }
        var d = Common(p);
        d["award_money"] = money;
        d["redbags"] = bag;
        return Ok(d);
    }

    Dictionary<string, object> Award(PlayerState p, NameValueCollection f)
    {
        var sid = f["id"] ?? "";
        int.TryParse(f["n"], out var n);
        int.TryParse(sid, out var id);
        if (n == 1)
        {
            var r = p.AwardRecords.Find(x => x.Id == id);
            if (r != null)
            {
                Lv(p, r.Type) = r.Level;
                p.AwardRecords.Remove(r);
                p.AppliedRecords.Add(r);
                return Ok(new() { ["award_money"] = 0, ["money_total"] = M(p.MoneyTotal) });
            }
            if (id == 1 || id == 2)
            {
                p.SexRw = id;
                return Ok(new() { ["sex_rw"] = id, ["money_total"] = M(p.MoneyTotal), ["award_money"] = 0 });
            }
        }
        double money = -1;
        if (n == 2 && p.RedBags.Find(x => x.Id == id) is RedBag b)
        {
            p.RedBags.Remove(b);
            money = b.Money;
        }
        if (n == 4 && p.RegisterRedbag == 0 && data["register_redbag"][sid] is JsonNode reg)
        {
            p.RegisterRedbag = 1;
            money = (double)reg;
        }
        if (money < 0) return Err(400, "nothing to award");
        p.MoneyTotal = M(p.MoneyTotal + money);
        return Ok(new() { ["award_money"] = M(money), ["money_total"] = p.MoneyTotal });
    }

    Dictionary<string, object> Share(PlayerState p, NameValueCollection f)
    {
        if (f["n"] == "23")
        {
            p.FreeTipNums = Math.Max(0, p.FreeTipNums - 1);
            return Ok(new() { ["free_tip_nums"] = p.FreeTipNums });
        }
        if (f["n"] != "6") return Err(400, "unknown share");
        int got = p.Frequency < I("reply_power_max") ? 1 : 0;
        p.Frequency += got;
        return Ok(new() { ["jl_frequency"] = got, ["frequency"] = p.Frequency, ["reply_power_time"] = p.ReplyPowerTime });
    }

    Dictionary<string, object> Withdraw(PlayerState p, NameValueCollection f)
    {
        if (!double.TryParse(f["total"], NumberStyles.Float, CultureInfo.InvariantCulture, out var t)) return Err(400, "提现金额有误");
        t = M(t);
        if (t < D("money_draw")) return Err(400, $"提现金额不能低于{D("money_draw")}元");
        if (t > M(p.MoneyTotal)) return Err(400, "余额不足");
        p.MoneyTotal = M(p.MoneyTotal - t);
        return Ok(new() { ["money_total"] = p.MoneyTotal });
    }
}
