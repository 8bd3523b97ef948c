/*
 * Plays the game through GameHost as a player would. Clicks go by UI path and waits are seconds of
 * frames. Checks read three things: the screen dump in g.Screen, the request and SDK log in g.Log,
 * and the server's record in g.Player. SkipToLevel1 and WinLevels1And2 build the common starting
 * points, and tests write Player fields mid-run to steer the server.
 */
using System;
using Xunit;

// Jobs 2-8 and 12 of ../shared/JOBS.md: red bags, levels, answers, hints, lives, upgrades, result screens.
// Level N's right answer is option N % 4 + 1 (server stand-in's question order).
public class PlayTests
{
    const string Opt = "GameView/Content/SoundChose/Option", Win = "GameSettleView/WinContent/", Bag = "RedBoxView/ReceiveContent/",
        Song = "♪ http://127.0.0.1:8080/upload/song/";

    static string Level(int n) => $"LevelNum \"第<size=70>{n}</size>关\"";

    /// <summary>
    /// Skips the registration red bag and waits 1.5 s for level 1. With guide false, the AwardGuid
    /// guide is marked done first, so no highlight or overlay appears.
    /// </summary>
    static GameHost SkipToLevel1(bool guide = true)
    {
        var g = new GameHost();
        if (!guide) g.Call("GameLogic", "SetGuideComplete", "AwardGuid");
        g.Click(Bag + "SkipBtn", 1.5f);
        return g;
    }

    /// <summary>
    /// Level 1's answer is option 2 and level 2's is option 3. The second win is where a red bag
    /// opens, which Job07 and Job08 build on.
    /// </summary>
    static void WinLevels1And2(GameHost g)
    {
        g.Click(Opt + "2", 1.5f);
        g.Click(Win + "PlayAgain", 1.5f);
        g.Click(Opt + "3", 1.5f);
    }

    static void NoAds(Action a)
    {
        Environment.SetEnvironmentVariable("ADS_FAIL", "1");
        try { a(); } finally { Environment.SetEnvironmentVariable("ADS_FAIL", null); }
    }

    [Fact]
    public void Job02_RegisterRedBagReceivedOrSkippedThenTheFirstLevelOpens()
    {
        using (var g = new GameHost())
        {
            g.Click(Bag + "ReceiveBtn", 0.2f);
            Assert.Matches(@"ReceiveBtn \[button\] rotation \(0\.0, [1-9]", g.Screen);
            g.Run(1);
            var s = g.Screen;
            Assert.Contains("MoneyContent\n    Title \"红包金额（元）\"\n    Number \"0.6\"", s);
            Assert.Contains("WithdrawBtn [button]\n    Text \"￥0.60\"", s);
            Assert.Equal(0.6, g.Player.MoneyTotal);
            g.Click("RedBoxView/MoneyContent/PlayGameBtn");
            Assert.Contains(Level(1), g.Screen);
            Assert.DoesNotContain("RedBoxView", g.Screen);
        }
        using (var g = SkipToLevel1())
        {
            Assert.Contains(Level(1), g.Screen);
            Assert.Contains("WithdrawBtn [button]\n      Text \"￥0.30\"", g.Screen);
            Assert.Equal(0.3, g.Player.MoneyTotal);
            Assert.Equal(1, g.Player.RegisterRedbag);
        }
        using (var g = new GameHost())
        {
            // The bag is already marked as taken on the server, and receiving it must still leave
            // no loading widget on screen.
            g.Player.RegisterRedbag = 1;
            g.Click(Bag + "ReceiveBtn", 1.5f);
            Assert.DoesNotContain("LoadingWidget", g.Screen);
        }
    }

    [Fact]
    public void Job03_GoGameOpensTheLevelWithSongDiscGuideAndHintPulse()
    {
        using var g = SkipToLevel1();
        g.Click("GameView/BackBtn");
        Assert.Contains("\nMainView\n", g.Screen);
        g.Click("MainView/GoGameBtn");
        var s = g.Screen;
        Assert.Contains("POST /api/idiomsinfo", g.Log);
        Assert.Contains(Level(1), s);
        string[] titles = { "月光邮差", "橘子汽水星球", "雨后的纸风车", "慢半拍的闹钟" };
        for (int i = 0; i < 4; i++) Assert.Matches($"Option{i + 1}[^\n]*\n +Text \"{titles[i]}\"", s);
        Assert.Contains(Song + "101.mp3 (loop)", s);
        // The guide colours the right answer, option 2, green and pulses it under the HollowWindow
        // overlay, while the hint button does not pulse yet.
        Assert.Contains("Option2 color RGBA(0.000, 1.000, 0.000, 1.000) [button] scale", s);
        Assert.Contains("HollowWindow", s);
        Assert.DoesNotContain("HintBtn [button] scale", s);
        // The dump line after Backgroud, kept as disc, changes while the disc turns, so a changed
        // line later means it rotated.
        var disc = g.Screen.Split("Backgroud")[1].Split('\n')[0];
        g.Run(3.5f);
        Assert.Contains("HintBtn [button] scale", g.Screen);
        Assert.DoesNotContain(disc, g.Screen);
        // Pausing stops the song and freezes the disc, which the unchanged line after 0.5 s shows.
        g.Click("GameView/Content/Sound/Pause", 0.3f);
        s = g.Screen;
        Assert.Contains("Pause [on]", s);
        Assert.DoesNotContain(Song, s);
        disc = s.Split("Backgroud")[1].Split('\n')[0];
        g.Run(0.5f);
        Assert.Contains(disc, g.Screen);
        g.Click("GameView/Content/Sound/Pause", 0.3f);
        Assert.Contains(Song + "101.mp3", g.Screen);
        Assert.DoesNotContain(disc, g.Screen);
        // Answering level 1 completes the AwardGuid guide and removes its overlay.
        Assert.True((bool)g.Call("GameLogic", "NeedGuide", "AwardGuid"));
        g.Click(Opt + "2", 0.2f);
        Assert.False((bool)g.Call("GameLogic", "NeedGuide", "AwardGuid"));
        Assert.DoesNotContain("HollowWindow", g.Screen);
        g.Run(1.5f);
        // Level 2 still opens offline and leaves no loading widget, so it must come from questions
        // already held.
        g.Network(false);
        g.Click(Win + "PlayAgain", 1.5f);
        Assert.Contains(Level(2), g.Screen);
        Assert.DoesNotContain("LoadingWidget", g.Screen);
    }

    [Fact]
    public void Job04_12_AnswersOpenFailAndWinScreensWhoseButtonsWork()
    {
        using var g = SkipToLevel1();
        g.Click(Opt + "1", 0.3f);
        var s = g.Screen;
        // A wrong answer tints the option and the background red, and posts the question id, the
        // chosen option id and the level number. A second later the fail screen shows one life
        // spent.
        Assert.Contains("Option1 color RGBA(0.984, 0.344, 0.398, 1.000)", s);
        Assert.Contains("Background color RGBA(1.000, 0.000, 0.000", s);
        Assert.Contains("form=id=101&aswer_id=102&number=1", g.Log);
        g.Run(1);
        Assert.Contains("FailContent\n    Title \"回答错误\"\n    Tip \"还差2关获得红包奖励\"", g.Screen);
        Assert.Equal(2, g.Player.Frequency);
        g.Click("GameSettleView/FailContent/PlayAgain", 1.5f);
        Assert.Contains(Level(1), g.Screen);
        g.Click(Opt + "2", 0.3f);
        // A right answer tints green, and the win screen then names the singer and song and shows
        // the disc image.
        Assert.Contains("Option2 color RGBA(0.148, 0.988, 0.766, 1.000)", g.Screen);
        Assert.Contains("Background color RGBA(0.000, 1.000, 0.000", g.Screen);
        g.Run(1);
        s = g.Screen;
        Assert.Contains("SoundTitle \"林小舟 『橘子汽水星球』\"\n      Backgroud\n        Image <64x64>", s);
        Assert.Contains("UpgradeTip \"还差1关获得红包奖励\"", s);
        Assert.DoesNotContain("UpgradeBtn", s);
        Assert.Contains(Song + "101.mp3 (loop)", s);
        Assert.Equal(2, g.Player.GateNumber);
        g.Click(Win + "Sound/Pause", 0.3f);
        Assert.DoesNotContain(Song, g.Screen);
        g.Click(Win + "Sound/Pause", 0.3f);
        Assert.Contains(Song + "101.mp3", g.Screen);
        g.Click(Win + "PlayAgain", 1.5f);
        Assert.Contains(Level(2), g.Screen);
        Assert.Contains(Song + "102.mp3", g.Screen);
        // Winning level 2 reaches the red bag step. The upgrade button appears, and the dump order
        // shows the red bag view stacked above the win screen and its guide overlay.
        g.Click(Opt + "3", 1.5f);
        s = g.Screen;
        Assert.Contains("UpgradeBtn [button]\n      Text \"升级舞台\"", s);
        Assert.Matches("GameSettleView(.|\n)*HollowWindow(.|\n)*RedBoxView\n  ReceiveContent", s);
        g.Click(Win + "IndexBtn");
        s = g.Screen;
        Assert.StartsWith("MainView", s);
        Assert.DoesNotContain("RedBoxView", s);
        Assert.DoesNotContain("GameSettleView", s);
        Assert.Contains("♪ background", s);
    }

    [Fact]
    public void Job05_HintFreeThenByVideoElseATip()
    {
        using var g = SkipToLevel1(guide: false);
        Assert.DoesNotContain("Option2 color", g.Screen);
        // The first free hint marks option 2 and leaves a badge showing 1 free hint left, matching
        // the server.
        g.Click("GameView/Content/HintBtn");
        var s = g.Screen;
        Assert.Contains("Option2 color RGBA(0.000, 1.000, 0.000, 1.000) [button] scale", s);
        Assert.Contains("Tip\n        Text \"1\"", s);
        Assert.Equal(1, g.Player.FreeTipNums);
        g.Click("GameView/Content/HintBtn");
        Assert.DoesNotContain("Tip\n", g.Screen);
        Assert.Equal(0, g.Player.FreeTipNums);
        g.Click(Opt + "2", 1.5f);
        g.Click(Win + "PlayAgain", 1.5f);
        Assert.DoesNotContain("Option3 color", g.Screen);
        Assert.DoesNotContain("ShowRewardAd", g.Log);
        // With no free hints left, the hint plays a reward video, then posts the reward request,
        // then marks option 3.
        g.Click("GameView/Content/HintBtn");
        Assert.Contains("Option3 color RGBA(0.000, 1.000, 0.000, 1.000) [button] scale", g.Screen);
        Assert.Matches("ShowRewardAd(.|\n)*form=n=23", g.Log);
        NoAds(() => g.Click("GameView/Content/HintBtn"));
        Assert.Contains("TipWindow\n  Content\n    Text \"抱歉当前没有视频\"", g.Screen);
    }

    [Fact]
    public void Job03_04_06_OutOfLivesCountdownFetchesALifeAndVideoGivesOne()
    {
        using var g = SkipToLevel1();
        // Two fails take lives from 3 to 1.
        g.Click(Opt + "1", 1.5f);
        g.Click("GameSettleView/FailContent/PlayAgain", 1.5f);
        g.Click(Opt + "1", 1.5f);
        g.Click("GameSettleView/FailContent/PlayAgain", 1.5f);
        // The life timer started 55 s ago, and the refill period is one minute (RuleTests). That
        // leaves about 5 s, so after the third fail and its 2 s wait the dump shows no lives and a
        // timer of 00:00:01 to 05.
        g.Player.ReplyPowerTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 55;
        g.Click(Opt + "1", 2);
        Assert.Matches("PowerContent\n    Title \"体力不足\"(.|\n)*Timer \"00:00:0[1-5]\"", g.Screen);
        Assert.Equal(0, g.Player.Frequency);
        g.Click("GameSettleView/PowerContent/BackBtn");
        Assert.Matches("Number \"×0\"\n    Timer \"00:00:0[1-5]\"", g.Screen);
        g.Click("MainView/GoGameBtn");
        Assert.Contains("PowerContent", g.Screen);
        // Opening the out-of-lives screen twice still leaves exactly one GameSettleView handler on
        // the countdown.
        Assert.Single(((Delegate)g.Get("GameRunData", "frequencyCountDown")).GetInvocationList(), h => h.Target?.GetType().Name == "GameSettleView");
        // With no lives, Go does not request questions, so idiomsinfo appears only once in the
        // log.
        Assert.Equal(2, g.Log.Split("/api/idiomsinfo").Length);
        g.Click("GameSettleView/PowerContent/VideoBtn");
        Assert.Contains("FrequencyWindow\n  Content\n    Title \"获得体力\"\n    Note\n      Text \"×1\"", g.Screen);
        Assert.Contains("form=n=6", g.Log);
        Assert.Equal(1, g.Player.Frequency);
        g.Click("FrequencyWindow/Content/OkButton", 0.2f);
        g.Click("GameSettleView/BackBtn");
        Assert.Matches("Number \"×1\"\n    Timer \"00:00:0[1-5]\"", g.Screen);
        int asked = g.Log.Split("/api/frequencytime").Length;
        // Moving the timer start 5 s earlier makes the countdown reach zero. Frames run for at
        // most 6 s until a frequencytime request is logged, then 0.1 s more lets its reply bring
        // lives to 2.
        g.Player.ReplyPowerTime -= 5;
        for (int i = 0; i < 60 && g.Log.Split("/api/frequencytime").Length == asked; i++) g.Run(0.1f);
        g.Run(0.1f);
        Assert.Equal(2, g.Player.Frequency);
        Assert.Contains("Number \"×2\"\n    Timer \"00:00:00\"", g.Screen);
        // Lives are still below the maximum of 3, so a new countdown starts from about a minute
        // and shows as 00:00:5x.
        g.Run(1);
        Assert.Matches("Number \"×2\"\n    Timer \"00:00:5", g.Screen);
    }

    [Fact]
    public void Job07_RedBagAfterAWinNeedsAVideoThenWithdrawOrBack()
    {
        using var g = SkipToLevel1();
        WinLevels1And2(g);
        NoAds(() => g.Click(Bag + "ReceiveBtn"));
        Assert.Contains("TipWindow\n  Content\n    Text \"当前没有广告\"", g.Screen);
        Assert.Contains("RedBoxView\n  ReceiveContent", g.Screen);
        g.Click(Bag + "ReceiveBtn", 0.3f);
        Assert.Contains("[Pangolin] ShowRewardAd", g.Log);
        Assert.Matches(@"ReceiveBtn \[button\] rotation \(0\.0, [1-9]", g.Screen);
        g.Run(1);
        // The bag pays 0.5, taking the total from 0.3 to 0.8.
        Assert.Contains("Number \"0.5\"", g.Screen);
        Assert.Equal(0.8, g.Player.MoneyTotal);
        g.Click("RedBoxView/MoneyContent/WithdrawBtn");
        Assert.Contains("BalanceWindow\n  Content\n    Title \"我的余额\"\n    Balance \"￥0.80\"", g.Screen);
        Assert.DoesNotContain("RedBoxView", g.Screen);
        g.Click("BalanceWindow/Content/CloseBtn");
        g.Click(Win + "PlayAgain", 1.5f);
        // Level 3's answer is option 4, so option 1 fails, and a fail opens no bag. Winning levels
        // 3 and 4 brings a second bag that pays 0.5 more, for 1.3.
        g.Click(Opt + "1", 1.5f);
        Assert.Contains("FailContent", g.Screen);
        Assert.DoesNotContain("RedBoxView", g.Screen);
        g.Click("GameSettleView/FailContent/PlayAgain", 1.5f);
        g.Click(Opt + "4", 1.5f);
        g.Click(Win + "PlayAgain", 1.5f);
        g.Click(Opt + "1", 1.5f);
        g.Click(Bag + "ReceiveBtn", 1.5f);
        Assert.Equal(1.3, g.Player.MoneyTotal);
        g.Click("RedBoxView/MoneyContent/BackBtn");
        Assert.DoesNotContain("RedBoxView", g.Screen);
        Assert.Contains("WinContent", g.Screen);
    }

    [Fact]
    public void Job08_UpgradeStageFromTheRecordWithGuideAndAward()
    {
        using var g = SkipToLevel1();
        WinLevels1And2(g);
        g.Click(Bag + "SkipBtn");
        Assert.DoesNotContain("RedBoxView", g.Screen);
        Assert.Single(g.Player.RedBags);
        // Upgrade on the win screen goes to the main view. There the upgrade button, a "!" badge
        // and the guide overlay replace the progress tip.
        g.Click(Win + "UpgradeBtn");
        var s = g.Screen;
        Assert.Contains("UpgradeBtn [button]\n    Text \"升级舞台\"", s);
        Assert.Contains("Tip \"!\"", s);
        Assert.DoesNotContain("UpgradeTip", s);
        Assert.Contains("HollowWindow", s);
        // Upgrading posts the request, raises the build level to 2, loads stage image 2 and shows
        // the award. The tip moves to the next goal, and the button and badge go away.
        g.Click("MainView/UpgradeBtn");
        s = g.Screen;
        Assert.Contains("form=n=1&id=100", g.Log);
        Assert.Equal(2, g.Player.BuildLevel);
        Assert.Contains("GET /upload/stage/2.png", g.Log);
        Assert.Contains("AwardWindow\n  Content\n    Text \"恭喜获得街角小台\"", s);
        Assert.Contains("UpgradeTip \"还差1关获得街头歌手\"", s);
        Assert.DoesNotContain("UpgradeBtn", s);
        Assert.DoesNotContain("Tip \"!\"", s);
        Assert.Contains("HollowWindow", s);
        g.Click("AwardWindow/Content/OkBtn");
        // The build_level guide stays pending, with its overlay, until the stage image is clicked.
        Assert.True((bool)g.Call("GameLogic", "NeedGuide", "build_level"));
        g.Click("MainView/StageImage");
        Assert.False((bool)g.Call("GameLogic", "NeedGuide", "build_level"));
        Assert.DoesNotContain("HollowWindow", g.Screen);
    }
}
