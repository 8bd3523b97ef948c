/*
 * Checks the rules the jobs rest on by calling game types directly: config, draw and question
 * parsing into GameRunData, the lives countdown, tip and upgrade strings, AES key length,
 * PanelSystem pages and windows, Timer and UIEventTrigger. GameRunData is static and shared, so
 * tests set or reset the fields they depend on first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules, branches and error paths the jobs rest on, through the game's types in the default load context.
public class RuleTests
{
    /// <summary>
    /// Starts the server, starts the panel system once with its UI root, and returns the UI
    /// camera's transform, under which panels are parented.
    /// </summary>
    static Transform Ui()
    {
        _ = TestEnv.Server;
        if (PanelRoot.GetUICamera() == null) PanelSystem.Instance.Init("UI");
        return PanelRoot.GetUICamera().transform;
    }

    [Fact]
    public void GameRunDataParsesConfigDrawAndQuestions()
    {
        LibraryTests.Login();
        var p = TestEnv.Server.Players[GameData.Uid];
        // Both are reset so the config is parsed afresh and the count of 6 discourses holds.
        GameRunData.personDiscourses.Clear();
        GameLogic.isInitConfig = false;
        GameLogic.RequsetConfig();
        GameLogic.RequestDraw();
        GameLogic.RequestQuestion(1);
        TestEnv.Run(0.05f);
        Assert.Equal("街角小台", GameRunData.stageDatas[1].name);
        Assert.Equal(2, GameRunData.stageDatas[1].step);
        Assert.Equal(4, GameRunData.memberDatas.Count);
        Assert.Equal(6, GameRunData.subMemberDatas[5].level);
        Assert.Equal((1, 3, 1f, "kefu_demo"), (GameRunData.replyPhysicalPower, GameRunData.maxFrequency, GameRunData.minimumWithdrawal, GameRunData.weixin_id));
        Assert.Equal("琴弦刚换好。", GameRunData.personDiscourses[2][1]);
        Assert.Equal(6, GameRunData.personDiscourses.Count);

        // registerRedbag is true while the server record is 0, which means the bag has not been
        // taken.
        Assert.Equal((p.RegisterRedbag == 0, p.MemberLevel, p.BuildLevel, p.MemberSubLevel), (GameRunData.registerRedbag,
            GameRunData.currentMember.level, GameRunData.currentStage.level, GameRunData.currentSubMember.level));
        Assert.Equal((p.Frequency, p.FreeTipNums, p.SexRw, (float)p.MoneyTotal), (GameRunData.frequency, GameRunData.hintNumber, GameRunData.currentSex, GameRunData.moneyTotal));
        Assert.NotEmpty(GameRunData.TargetTip.minKey);

        var q = GameRunData.CurrentQuestion;
        Assert.Equal(3, GameRunData.questionDatas.Count);
        Assert.Equal((p.GateNumber, p.GateNumber), (GameRunData.CurrentLevel, q.number));
        Assert.EndsWith($"/upload/song/{q.id}.mp3", q.audioUrl);
        // The four options have distinct ids, and the one whose id equals the question id carries
        // the question title; that option is the right answer.
        Assert.Equal(4, q.options.Select(o => o.id).Distinct().Count());
        Assert.Equal(q.title, q.options.Single(o => o.id == q.id).title);
    }

    [Fact]
    public void SetFrequencyCountsDownOnlyBelowTheMaximumWithAReplyTime()
    {
        LibraryTests.Login();
        GameRunData.maxFrequency = 3;
        GameRunData.replyPhysicalPower = 1;
        var ticks = new List<int>();
        Action<int, bool> on = (t, done) => ticks.Add(t);
        GameRunData.frequencyCountDown += on;
        long now = HttpManager.timer / 1000;
        void Set(int f, long time)
        {
            GameRunData.SetFrequency(new Dictionary<string, object> { ["frequency"] = f, ["reply_power_time"] = time });
            // A 1.05 s run lets one countdown tick fire.
            TestEnv.Run(1.05f);
        }
        // At the maximum of 3, or with no reply time, no countdown runs. At 2 with the reply 10 s
        // ago one tick arrives: 60 − 10 − about 1 s of run leaves 48000–49000 ms.
        Set(3, now - 10);
        Set(2, 0);
        Assert.Empty(ticks);
        Set(2, now - 10);
        Assert.InRange(ticks.Single(), 48000, 49000);
        // The reply time is more than a minute past, so the game ends with the server's 3 and adds
        // no further tick.
        TestEnv.Server.Players[GameData.Uid].Frequency = 3;
        Set(1, now - 61);
        GameRunData.frequencyCountDown -= on;
        Assert.Single(ticks);
        Assert.Equal(3, GameRunData.frequency);
    }

    [Fact]
    public void TipAndUpgradeStrings()
    {
        // With nextstep 1 below nextredbagn 2 the stage goal shows. Once nextstep reaches
        // nextredbagn, the red bag goal shows with that count.
        GameRunData.TargetTip = new TargetTipData { minKey = "获得街角小台", nextstep = 1, nextredbagn = 2 };
        Assert.Equal("还差1关获得街角小台", GameLogic.GetMinKetString());
        GameRunData.TargetTip.nextstep = 2;
        Assert.Equal("还差2关获得红包奖励", GameLogic.GetMinKetString());
        GameRunData.awardRecords.Clear();
        // An empty record queue yields no upgrade label, and each record type maps to its own
        // label.
        Assert.False(GameLogic.TryGetUpgradeString(out _));
        foreach (var (type, tip) in new[] { ("member_level", "升级角色"), ("build_level", "升级舞台"), ("member_sub_level", "招募团队") })
        {
            GameRunData.awardRecords.Clear();
            GameRunData.awardRecords.Enqueue(new AwardRecordData { type = type });
            Assert.True(GameLogic.TryGetUpgradeString(out var s));
            Assert.Equal(tip, s);
        }
        GameRunData.awardRecords.Clear();
    }

    [Fact]
    public void AesNeedsTheKeyCutTo16Bytes()
    {
        const string iv = "YOUR_AES_IV_HERE";
        // The key has 17 characters, yet its first 16 decrypt the sign, so only 16 bytes are used.
        // A wrong key throws.
        var sign = AesTool.AESEncrypt("time=1", "YOUR_AES_KEY_HERE", iv);
        Assert.Equal("time=1", AesTool.AESDecrypt(sign, "YOUR_AES_KEY_HER", iv));
        Assert.ThrowsAny<CryptographicException>(() => AesTool.AESDecrypt(sign, "ANOTHER_KEY", iv));
    }

    [Fact]
    public void PanelSystemSwapsPagesAndReusesWindows()
    {
        var root = Ui();
        var ps = PanelSystem.Instance;
        var changes = new List<string>();
        Action<string, string> on = (o, n) => changes.Add(o + ">" + n);
        ps.PageChangeEvent += on;
        // Opening a page closes the current one and raises PageChangeEvent with the old and new
        // names. The first old name is whatever page was already open.
        var a = ps.OpenPage<PanelView>("WithdrawWindow", null);
        var b = ps.OpenPage<PanelView>("AwardWindow", null);
        ps.PageChangeEvent -= on;
        Assert.EndsWith(">WithdrawWindow", changes[0]);
        Assert.Equal("WithdrawWindow>AwardWindow", changes[1]);
        Assert.False(a.IsOpen);
        Assert.True(b.IsOpen);
        // A second window of the same type reuses the first, keeps one object under the root, and
        // takes the new text. Clean then closes windows but leaves the page.
        var tip = ps.OpenWindow<TipWindow>("a");
        Assert.Same(tip, ps.OpenWindow<TipWindow>("b"));
        Assert.Single(root.Cast<Transform>(), t => t.name == "TipWindow");
        Assert.Equal("b", tip.transform.Find("Content/Text").GetComponent<Text>().text);
        ps.Clean();
        Assert.False(tip.IsOpen);
        Assert.True(b.IsOpen);
    }

    [Fact]
    public void TimerTicksOncePerTriggerAndCompletesOnce()
    {
        var log = new List<int>();
        // The updates are uneven, and the 500 ms one comes before Start. The log must still hold
        // ticks 1, 2, 3 followed by exactly one completion.
        var t = new Timer { TriggerTime = 300, OnUpdate = log.Add, OnComplete = () => log.Add(-1) };
        t.Init(1000);
        t.Update(500);
        t.Start();
        t.Update(650);
        t.Update(600);
        t.Update(400);
        Assert.Equal(new[] { 1, 2, 3, -1 }, log);
    }

    [Fact]
    public void UIEventTriggerDispatchesEveryListener()
    {
        var go = new GameObject("Tap");
        go.transform.SetParent(Ui());
        // Get returns the same trigger on a second call.
        var trigger = UIEventTrigger.Get(go.transform);
        Assert.Same(trigger, UIEventTrigger.Get(go.transform));
        var log = new List<object>();
        trigger.onClick += () => log.Add("click");
        trigger.onClickWithName += log.Add;
        trigger.onClickWithObject += log.Add;
        // One click raises all three events in order: plain, with the name, then with the object.
        Assert.Null(Host.Click("Tap"));
        UnityEngine.Object.Destroy(go);
        Assert.Equal(new object[] { "click", "Tap", go }, log);
    }
}
