/*
 * Runs whole-game scenarios through GameHost, one fresh install per test. A test clicks paths,
 * runs frames of 0.1 s, switches network and focus, or calls static game methods by reflection. It
 * then asserts on three things: the text dump of the screen, the console log captured for that
 * host, and the player records the test server keeps. Game types live in the host's own load
 * context, so the helpers reach them by name and reflection. Times given to Run and Click add to
 * the three seconds each booted host has already run, and log counts cover everything since boot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Jobs 9-11 and 13-17 of ../shared/JOBS.md.
public class AppTests
{
    /// <summary>
    /// Counts non-overlapping literal matches. Regex.Escape stops '.', '[' and '{' in log lines
    /// from acting as pattern syntax. For example, N("aaa", "aa") is 1.
    /// </summary>
    static int N(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;
    /// <summary>
    /// Reaches the game assembly loaded in the host's context through the element type of the value
    /// in GameRunData.awardRecords. It then builds the named type with its parameterless
    /// constructor. A null awardRecords or an unknown type name throws.
    /// </summary>
    static object New(GameHost g, string type) => Activator.CreateInstance(g.Get("GameRunData", "awardRecords").GetType().GenericTypeArguments[0].Assembly.GetType(type));
    /// <summary>
    /// A one-element array holding null. As a params argument it makes Call see one argument, so a
    /// one-parameter method is chosen and receives null. A bare null would arrive as a null array
    /// instead.
    /// </summary>
    static readonly object[] Null = { null };
    // "" = a member-1 bubble at full size under Teams, " scale 0.00" = shrunk, null = none
    static string Bubble(GameHost g) => Regex.Match(g.Screen, @"\n      (LeftDialogue|RightContent)( scale 0.00)?\n.*\n\s+Text ""(节奏交给我！|今天状态不错。)""") is { Success: true } m ? m.Groups[2].Value : null;

    [Fact]
    public void Job09_CollectionsOpenFromMainView()
    {
        using var g = new GameHost();
        // Each Click runs one second of frames unless told otherwise, so the window must open
        // within that time.
        g.Click("MainView/StageImage");
        var s = g.Screen;
        // A multi-line slice ties the Selected or Des line to the item named just above it.
        Assert.Contains("Name \"地下室\"\n          Selected \"当前\"\n", s);
        Assert.Contains("Name \"街角小台\"\n          Des \"完成第2关\"\n        Item", s);
        g.Click("StageWindow/Content/CloseBtn");

        g.Click("MainView/CharacterPos");
        s = g.Screen;
        Assert.Contains("Name \"见习歌手\"\n          Selected \"当前\"\n", s);
        Assert.Contains("Name \"街头歌手\"\n          Des \"完成第3关\"\n        Item", s);
        Assert.Contains("Boy [off]", s);
        // Two seconds let the change reach the server and the gif download. The test then checks
        // the server record, the toggle and the request log.
        g.Click("SingerWindow/Content/Toggles/Boy", 2);
        Assert.Equal(1, g.Player.SexRw);
        Assert.Contains("Boy [on]", g.Screen);
        Assert.Contains("GET /upload/cgxyx/1/1.gif", g.Log);
        g.Click("SingerWindow/Content/Toggles/Girl", 2);
        Assert.Equal(2, g.Player.SexRw);
        // The count covers the host's whole log, so the 2/1.gif request must appear twice since
        // boot.
        Assert.Equal(2, N(g.Log, "GET /upload/cgxyx/2/1.gif"));
        g.Click("SingerWindow/Content/CloseBtn");

        g.Click("MainView/TeamScrollRect", 2);
        s = g.Screen;
        // The dump prints each image's texture size, which shows that the downloaded pictures were
        // decoded.
        Assert.Contains("Name \"鼓手\"\n          Image <32x32>", s);
        Assert.Contains("Name \"舞者\"\n          Image <64x64>", s);
    }

    [Fact]
    public void Collections_FollowTheServersLevelsAndSexOnReopen()
    {
        using var g = new GameHost();
        g.Click("MainView/TeamScrollRect", 2);
        g.Click("SubMemberWindow/Content/CloseBtn");
        var p = g.Player;
        (p.BuildLevel, p.MemberLevel, p.MemberSubLevel, p.SexRw) = (3, 2, 2, 1);
        // Only the server record changed. RequestDraw with one null argument, followed by two
        // seconds of frames, lets the game fetch the new values before the windows reopen.
        g.Call("GameLogic", "RequestDraw", Null);
        g.Run(2);
        g.Click("MainView/TeamScrollRect", 2);
        Assert.Contains("Name \"吉他手\"\n          Image <32x32>", g.Screen);
        g.Click("SubMemberWindow/Content/CloseBtn");
        g.Click("MainView/CharacterPos");
        var s = g.Screen;
        Assert.Contains("Name \"街头歌手\"\n          Selected \"当前\"\n", s);
        Assert.Contains("Boy [on]", s);
        // Reopening with levels taken from the server must send no award request.
        Assert.Equal(0, N(g.Log, "POST /api/award"));
        g.Click("SingerWindow/Content/CloseBtn");
        g.Click("MainView/StageImage");
        s = g.Screen;
        Assert.Contains("Name \"小剧场\"\n          Selected \"当前\"\n", s);
        Assert.Contains("Name \"体育馆\"\n          Des \"完成第8关\"\n", s);
    }

    [Fact]
    public void Job10_WithdrawFromTheBalanceWindow()
    {
        using var g = new GameHost();
        g.Click("MainView/WithdrawBtn");
        var s = g.Screen;
        Assert.Contains("Balance \"￥0.00\"", s);
        Assert.Contains("Min \"满1.00元可提现\"", s);
        g.Click("BalanceWindow/Content/WithdrawBtn");
        Assert.Contains("Text \"余额不足1.00元，无法提现\"", g.Screen);
        Assert.Equal(0, N(g.Log, "/api/withdraw"));

        g.Player.MoneyTotal = 1.5;
        // The balance is set on both sides. Reflection does not convert values, so 1.5f must match
        // the field's type.
        g.Set("GameRunData", "moneyTotal", 1.5f);
        // No frame runs between the field change and this dump.
        Assert.Contains("Balance \"￥1.50\"", g.Screen);
        g.Click("BalanceWindow/Content/WithdrawBtn");
        s = g.Screen;
        Assert.Contains("POST /api/withdraw uid=" + g.Player.Uid + " form=total=1.5", g.Log);
        Assert.DoesNotContain("BalanceWindow", s);
        Assert.Contains("添加客服微信\\nkefu_demo\\n领取红包\"", s);
        Assert.Contains("Flag \"标识符：" + g.Get("SystemInfo", "deviceUniqueIdentifier", "UnityEngine") + "\"", s);
        // After the accepted withdrawal, the server record is at zero.
        Assert.Equal(0, g.Player.MoneyTotal);
    }

    [Fact]
    public void Withdraw_FromTheGameView_RefusedByTheServer_StaysOnTheBalance()
    {
        using var g = new GameHost();
        // Skipping the red bag pays 0.3 and enters the game view, whose withdraw button opens the
        // same balance window.
        g.Click("RedBoxView/ReceiveContent/SkipBtn", 2);
        g.Click("GameView/Content/WithdrawBtn");
        Assert.Contains("Balance \"￥0.30\"", g.Screen);
        // Only the game's field becomes 2, while the server keeps 0.3. The assertions below
        // require the window to stay open with no withdraw window or loading widget.
        g.Set("GameRunData", "moneyTotal", 2f);
        g.Click("BalanceWindow/Content/WithdrawBtn");
        var s = g.Screen;
        Assert.Contains("Balance \"￥2.00\"", s);
        Assert.DoesNotContain("WithdrawWindow", s);
        Assert.DoesNotContain("LoadingWidget", s);
        Assert.Equal(0.3, g.Player.MoneyTotal);
        Assert.Contains("POST /api/withdraw", g.Log);
    }

    [Fact]
    public void Job11_TeamBubblesPopUpInTurnOverMusic()
    {
        using var g = new GameHost();
        Assert.DoesNotContain("Dialogue", g.Screen);
        // With the boot's three seconds, about 6.5 s have passed and a full-size bubble shows.
        // Three seconds later it has shrunk to scale 0, and 2.5 s after that it is back.
        g.Run(3.5f);
        Assert.Equal("", Bubble(g));
        Assert.Contains("♪ background (loop)", g.Screen);
        g.Run(3);
        Assert.Equal(" scale 0.00", Bubble(g));
        g.Run(2.5f);
        Assert.Equal("", Bubble(g));
    }

    [Fact]
    public void Bubbles_DoNotLingerOverTheReturnToMainView()
    {
        using var g = new GameHost();
        g.Run(3.5f);
        Assert.Equal("", Bubble(g));
        g.Click("RedBoxView/ReceiveContent/SkipBtn", 2);
        // Entering the game and returning must take the bubble down. About 4.5 s after the return,
        // a bubble shows again.
        g.Click("GameView/BackBtn", 0.5f);
        Assert.Null(Bubble(g));
        g.Run(4.5f);
        Assert.Equal("", Bubble(g));
    }

    [Fact]
    public void Job13_LoadingAnimatesTimesOutIntoATipThatHides()
    {
        using var g = new GameHost();
        g.Call("LoadingWidget", "LoadStart", Null);
        // The dots grow at about 0.25, 0.75 and 1.25 s after LoadStart.
        g.Run(0.25f);
        Assert.Contains("LoadingWidget\n  Text \"加载中.\"\n", g.Screen);
        g.Run(0.5f);
        Assert.Contains("LoadingWidget\n  Text \"加载中..\"\n", g.Screen);
        g.Run(0.5f);
        Assert.Contains("LoadingWidget\n  Text \"加载中...\"\n", g.Screen);
        // By about 4.25 s the widget has timed out into a tip. The tip is still up about a second
        // later and gone after another 0.7 s.
        g.Run(3);
        var s = g.Screen;
        Assert.DoesNotContain("LoadingWidget", s);
        Assert.Contains("TipWindow\n  Content\n    Text \"等待中，请稍后继续操作。\"", s);
        g.Run(1);
        Assert.Contains("等待中", g.Screen);
        g.Run(0.7f);
        Assert.DoesNotContain("TipWindow", g.Screen);

        // This instance is built in the game's context and filled by reflection. A 0.5 s timeout
        // with empty tip text ends within 0.7 s and shows no tip.
        var data = New(g, "LoadingData");
        data.GetType().GetField("time").SetValue(data, 0.5f);
        data.GetType().GetField("timeOutText").SetValue(data, "");
        g.Call("LoadingWidget", "LoadStart", data);
        g.Run(0.7f);
        s = g.Screen;
        Assert.DoesNotContain("LoadingWidget", s);
        Assert.DoesNotContain("TipWindow", s);
    }

    [Fact]
    public void Loading_EndedOrRestarted_MovesItsTimeOut()
    {
        using var g = new GameHost();
        g.Call("LoadingWidget", "LoadStart", Null);
        g.Run(3);
        // Restarting at 3 s resets the timeout. At 5 s the widget is still up, although a single
        // start times out by about 4.25 s. It is gone 4.5 s after the restart.
        g.Call("LoadingWidget", "LoadStart", Null);
        g.Run(2);
        Assert.Contains("LoadingWidget", g.Screen);
        g.Run(2.5f);
        Assert.DoesNotContain("LoadingWidget", g.Screen);
        Assert.Contains("等待中", g.Screen);
        g.Run(2);
        g.Call("LoadingWidget", "LoadStart", Null);
        // Ending right after a start hides the widget at once, and the five seconds that follow
        // show no tip window.
        g.Call("LoadingWidget", "LoadEnd");
        Assert.DoesNotContain("LoadingWidget", g.Screen);
        g.Run(5);
        Assert.DoesNotContain("TipWindow", g.Screen);
    }

    [Fact]
    public void Job14_NetworkOffTipsOnRedrawsFailedRequestTips()
    {
        using var g = new GameHost();
        var p = g.Player;
        (p.BuildLevel, p.MemberLevel, p.MemberSubLevel, p.SexRw) = (2, 2, 3, 1);
        // The server levels change first. The network then goes off and comes back, and the game
        // redraws from the new values.
        g.Network(false);
        g.Run(0.5f);
        Assert.Contains("Text \"无网络连接！\"", g.Screen);
        g.Network(true);
        g.Run(2);
        // The count covers the whole log, including any draw sent during boot.
        Assert.Equal(2, N(g.Log, "POST /api/draw"));
        var s = g.Screen;
        Assert.Contains("Text \"街头歌手\"\n    Character <32x32>", s);
        Assert.Contains("Member2\n          Character <32x32>\n        Member3\n          Character <32x32>", s);
        Assert.Contains("GET /upload/cgxyx/1/2.gif", g.Log);
        Assert.Contains("GET /upload/stage/2.png", g.Log);

        g.Network(false);
        g.Run(0.5f);
        // While offline, the start-game click must show the failure tip within half a second and
        // send no idiom request.
        g.Click("MainView/GoGameBtn", 0.5f);
        Assert.Contains("Text \"请求失败，请稍后在试！\"", g.Screen);
        Assert.Equal(0, N(g.Log, "POST /api/idiomsinfo"));
    }

    [Fact]
    public void Job15_FocusReportsActivityAfterTheSceneLoad()
    {
        using var g = new GameHost();
        // The constructor boots and then focuses the game, which logs exactly one ActiveStart.
        Assert.Equal(1, N(g.Log, "[Jillion] ActiveStart"));
        g.Focus(false);
        // Each focus change appends its report as the last log line without a frame.
        Assert.EndsWith("[Jillion] ActiveEnd\n", g.Log);
        g.Focus(true);
        Assert.EndsWith("[Jillion] ActiveStart\n", g.Log);
    }

    [Fact]
    public void Job16_AnalyticsFacade()
    {
        string data;
        using (var g = new GameHost())
        {
            // The first host's data folder is kept so that the second host can boot on the same
            // install.
            data = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
            g.Click("RedBoxView/ReceiveContent/SkipBtn", 2);
            var bag = " TrackCustomKVEvent ReceiveRedBag {id=10, award_money=0.3, money_total=0.3}\n";
            // Both analytics back ends track the red bag with the same line, MTA first.
            Assert.Contains("[MTA]" + bag + "[Jillion]" + bag, g.Log);
            Assert.Contains("[MTA] TrackEndPage MainView\n[MTA] TrackBeginPage GameView\n", g.Log);
            g.Click("GameView/BackBtn");
            Assert.Contains("[MTA] TrackEndPage GameView\n[MTA] TrackBeginPage MainView\n", g.Log);

            var d = new Dictionary<string, string> { ["stage"] = "3" };
            g.Call("ShareAd", "TrackCustomBeginKVEvent", "Play", d);
            g.Call("ShareAd", "TrackCustomEndKVEvent", "Play", d);
            g.Call("ShareAd", "SetUpdateLevel", 12);
            // Call selects SetPurchase by its five parameters. The Jillion line shows every value
            // it forwards, with null for those not given.
            g.Call("ShareAd", "SetPurchase", "gem", null, 1, "wx", 600);
            g.Call("ShareAd", "SetRegister", "wechat");
            Assert.Null(g.Call("ShareAd", "GetCustomProperty", "ab"));
            g.Call("ShareAd", "PingTestSpeed");
            // The final empty string supplies the trailing newline, so the last lines and their
            // order are pinned exactly.
            Assert.EndsWith(string.Join("\n",
                "[MTA] TrackCustomBeginKVEvent Play {stage=3}",
                "[MTA] TrackCustomEndKVEvent Play {stage=3}",
                "[MTA] TrackCustomKVEvent UpdataLevel {Level=12}",
                "[Jillion] SetUpdataLevel 12",
                "[MTA] TrackCustomKVEvent Purchase {content_type=gem, payment_channel=wx, content_num=1, currenc_amount=600}",
                "[Jillion] SetPurchase gem null null 1 wx null True 600",
                "[MTA] TrackCustomKVEvent register {Channel=wechat}",
                "[Jillion] SetRegister wechat True",
                "[MTA] GetCustomProperty ab",
                "[MTA] TestSpeed {www.qq.com=80}", ""), g.Log);
        }
        // The first host has been disposed, which restored the console. This unbooted host picks a
        // fresh folder in its constructor, so the saved folder is put back before Boot. The new
        // log must then show no register or purchase.
        using var again = new GameHost(false);
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", data);
        again.Boot();
        again.Run(3);
        Assert.Contains("TrackBeginPage MainView", again.Log);
        Assert.DoesNotContain("SetRegister", again.Log);
        Assert.DoesNotContain("Purchase", again.Log);
    }

    [Fact]
    public void Job17_RewardVideoLoadsShowsAutoShowsAndFails()
    {
        using var g = new GameHost();
        var got = new List<string>();
        // R labels a callback: R("load1 ") called with true adds "load1 True".
        Action<bool> R(string who) => ok => got.Add(who + ok);
        g.Call("ShareAd", "LoadRewardAd", R("load1 "), R("video1 "), 1);
        g.Run(0.3f);
        g.Call("ShareAd", "LoadRewardAd", R("load2 "), R("video2 "), 1);
        // A second load while the first is ready is answered at once, and only one SDK load is
        // logged.
        Assert.Equal(new[] { "load1 True", "load2 True" }, got);
        Assert.Equal(1, N(g.Log, "[Pangolin] LoadRewardAd YOUR_REWARD_CODE_ID 1"));
        g.Call("ShareAd", "ShowRewardAd");
        g.Run(1);
        // One show reports to both waiting video callbacks. A second show with nothing loaded adds
        // no SDK show.
        Assert.Equal(new[] { "load1 True", "load2 True", "video1 True", "video2 True" }, got);
        g.Call("ShareAd", "ShowRewardAd");
        Assert.Equal(1, N(g.Log, "[Pangolin] ShowRewardAd"));

        got.Clear();
        g.Call("ShareAd", "LoadAutoShowRewardAd", R("load "), R("video "), 1);
        g.Run(1);
        Assert.Equal(new[] { "load True", "video True" }, got);
        // The auto-show variant loads and then shows within a second, giving the second SDK show.
        Assert.Equal(2, N(g.Log, "[Pangolin] ShowRewardAd"));

        got.Clear();
        Environment.SetEnvironmentVariable("ADS_FAIL", "1");
        try
        {
            g.Call("ShareAd", "LoadAutoShowRewardAd", R("load "), R("video "), 1);
            g.Run(0.5f);
        }
        finally { Environment.SetEnvironmentVariable("ADS_FAIL", null); }
        g.Call("ShareAd", "LoadRewardAd", R("again "), R("video "), 1);
        g.Run(0.5f);
        // The failing auto-show reports load False and calls no video callback and no SDK show.
        Assert.Equal(new[] { "load False", "again True" }, got);
        // The four SDK loads are the first load, the auto-show, the failed auto-show and "again";
        // the joined load added none.
        Assert.Equal(4, N(g.Log, "[Pangolin] LoadRewardAd"));
        Assert.Equal(2, N(g.Log, "[Pangolin] ShowRewardAd"));

        // An earlier load that fails after a later one started leaves the later one in place.
        g.Call("ShareAd", "ShowRewardAd");
        g.Run(1);
        got.Clear();
        Environment.SetEnvironmentVariable("ADS_FAIL", "1");
        try { g.Call("ShareAd", "LoadRewardAd", R("failed "), R("video "), 1); }
        finally { Environment.SetEnvironmentVariable("ADS_FAIL", null); }
        g.Call("ShareAd", "LoadRewardAd", R("later "), R("video "), 1);
        g.Run(0.5f);
        // No frame runs after this call, so "joined" is answered at once by the later load already
        // in place.
        g.Call("ShareAd", "LoadRewardAd", R("joined "), R("video "), 1);
        Assert.Equal(new[] { "failed False", "later True", "joined True" }, got);
    }

    [Fact]
    public void Job17_BannerSplashAndInterstitial()
    {
        using var g = new GameHost();
        var got = new List<string>();
        Action<bool> B = ok => got.Add("banner " + ok);
        // The boot has already loaded one 1080-wide banner and shown it.
        Assert.Equal(1, N(g.Log, "[Pangolin] LoadExpressBannerAd YOUR_BANNER_CODE_ID 1080 0"));
        Assert.Equal(1, N(g.Log, "[Pangolin] ShowExpressBannerAd"));
        g.Call("ShareAd", "IfNeedShowBannerAd");
        g.Call("ShareAd", "LoadBannerAd", B, 300, 100);
        g.Call("ShareAd", "ClearBanner");
        g.Call("ShareAd", "ShowBanner");
        // ShowBanner after ClearBanner adds nothing, so the close is the last line.
        Assert.EndsWith("[Pangolin] CloseExpressBannerAd\n", g.Log);
        g.Call("ShareAd", "LoadBannerAd", B, 300, 100);
        g.Run(0.3f);
        Assert.Contains("[Pangolin] LoadExpressBannerAd YOUR_BANNER_CODE_ID 300 100", g.Log);
        // Loading alone shows nothing: the show count is still the boot's one.
        Assert.Equal(1, N(g.Log, "[Pangolin] ShowExpressBannerAd"));
        g.Call("ShareAd", "ShowBanner");
        g.Call("ShareAd", "ClearBanner");
        g.Call("ShareAd", "IfNeedShowBannerAd");
        g.Run(0.3f);
        Assert.Equal(3, N(g.Log, "[Pangolin] LoadExpressBannerAd"));
        Assert.Equal(3, N(g.Log, "[Pangolin] ShowExpressBannerAd"));

        g.Call("ShareAd", "ShowSplashAd", (Action<bool>)(ok => got.Add("splash " + ok)), (Action)(() => got.Add("splash closed")), 3);
        g.Run(1.5f);
        Assert.Equal(new[] { "banner True", "banner True", "splash True", "splash closed" }, got);
        // Two splash loads are expected across the whole log, although the test makes one splash
        // call.
        Assert.Equal(2, N(g.Log, "[Pangolin] LoadSplashAd YOUR_SPLASH_CODE_ID 3"));

        var handler = New(g, "AdHandler");
        // AdHandler lives in the game's context, so its callback is set by reflection before the
        // SDK manager is called directly.
        handler.GetType().GetField("adLoadCompleted").SetValue(handler, (Action<bool>)(ok => got.Add("interstitial " + ok)));
        g.Call("PangolinSdkManager", "LoadInteractionAd", "YOUR_INTERACTION_CODE_ID", 600, 800, handler);
        g.Run(0.3f);
        g.Call("PangolinSdkManager", "ShowInteractionAd");
        Assert.Equal("interstitial True", got.Last());
        Assert.Contains("[Pangolin] LoadExpressInteractionAd YOUR_INTERACTION_CODE_ID 600 800", g.Log);
        Assert.EndsWith("[Pangolin] ShowExpressInteractionAd\n", g.Log);
    }
}
