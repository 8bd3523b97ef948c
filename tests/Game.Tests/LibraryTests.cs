/*
 * Calls the game's library types directly: AES signing, HttpManager requests, TimeMgr timers,
 * AudioManager and the Test component that drives a GifImage. Each test first reads TestEnv.Server
 * so the local server exists. It then advances frames with TestEnv.Run or Host.Frame, because
 * requests, coroutines and timers only move while frames run. Singletons and PlayerPrefs outlive a
 * test, so Job20 clears timers first and Job21 restores volume and pitch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 18-22 of ../shared/JOBS.md, through the game's types in the default load context.
public class LibraryTests
{
    /// <summary>
    /// The 18-byte plaintext in Job18 pads to two 16-byte AES blocks, which is 32 bytes, and Base64
    /// of 32 bytes is the 44 characters asserted there.
    /// </summary>
    const string Key = "YOUR_AES_KEY_HERE", Iv = "YOUR_AES_IV_HERE";

    /// <summary>
    /// Shared with RuleTests: logs in, waits 0.05 s of frames for the callback, and leaves
    /// GameData.Uid set for the signed calls that follow.
    /// </summary>
    internal static void Login()
    {
        _ = TestEnv.Server;
        bool ok = false;
        HttpManager.Login(r => ok = r);
        TestEnv.Run(0.05f);
        Assert.True(ok);
        Assert.NotEqual("", GameData.Uid);
    }

    [Fact]
    public void Job18_AesRoundTripAndSignedRequests()
    {
        var sign = AesTool.AESEncrypt("time=1700000000000", Key, Iv);
        Assert.Equal(44, sign.Length);
        Assert.Equal("time=1700000000000", AesTool.AESDecrypt(sign, Key, Iv));
        Login();
        string reply = null;
        // The sign is made with a different key, so the server must refuse this draw request with
        // code 401 instead of answering it.
        MonoBehaviourSingleton<NetRequestUtil>.Instance.Post(NetConfig.GetApiUrl(NetApi.Draw), null, r => reply = r.downloadHandler.text,
            new Dictionary<string, string> { ["gameid"] = GameData.GameId, ["uid"] = GameData.Uid, ["sign"] = AesTool.AESEncrypt("time=1", "WRONG_KEY", Iv) });
        TestEnv.Run(0.05f);
        Assert.Contains("\"code\":401", reply);
    }

    [Fact]
    public void Job19_HttpManagerPublicCalls()
    {
        Login();
        Dictionary<string, object> config = null, draw = null;
        Texture2D gif = null;
        AudioClip song = null;
        var form = new WWWForm();
        form.AddField("phone_model", "test");
        var pic = new GameObject("Pic", typeof(RawImage));
        // The picture starts hidden, and LoadWebImage must show it once the texture arrives.
        pic.SetActive(false);
        // All five requests are queued before one run of frames, so they are in flight together.
        HttpManager.PostRequestByApi(NetApi.Statusconfig, null, d => config = d);
        HttpManager.PostRequestByUrl(NetConfig.GetApiUrl(NetApi.Draw), form, d => draw = d);
        HttpManager.LoadWebImage(NetConfig.GetApiUrl(NetApi.StageUrl) + "1.png", pic.GetComponent<RawImage>());
        HttpManager.LoadWebImage(GameLogic.GetMemberGifUrl(2, 1), t => gif = t);
        HttpManager.LoadWebAudio(NetConfig.Instance.Api + "/upload/song/101.mp3", c => song = c);
        TestEnv.Run(0.05f);
        Assert.Equal("kefu_demo", ((Dictionary<string, object>)config["weixin_id"])["value"]);
        Assert.Equal(TestEnv.Server.Players[GameData.Uid].MemberLevel, int.Parse(draw["memberLevel"].ToString()));
        Assert.True(pic.activeSelf);
        Assert.Equal(64, pic.GetComponent<RawImage>().texture.width);
        Assert.Equal(32, gif.width);
        Assert.EndsWith("/upload/song/101.mp3", song.name);
        Assert.True(song.length > 0);
        Object.Destroy(pic);
    }

    [Fact]
    public void Job20_TimersStartTickCompleteAndDelete()
    {
        _ = TestEnv.Server;
        var mgr = MonoBehaviourSingleton<TimeMgr>.Instance;
        mgr.DeleAllTimer();
        var log = new List<string>();
        // Timer a lasts 1000 ms with a 300 ms trigger, so it ticks at 300, 600 and 900 ms and then
        // completes. Timer b has no trigger and would complete at 300 ms.
        var a = mgr.StartTimer(1000, 300, () => log.Add("start"), n => log.Add("tick" + n), () => log.Add("done"));
        var b = mgr.StartTimer(300, -1, null, null, () => log.Add("b"));
        a.Start();
        b.Start();
        TestEnv.Run(0.15f);
        // At 0.15 s b is still running, so deleting it succeeds and it never logs.
        Assert.True(mgr.DeleTimer(b));
        TestEnv.Run(0.85f);
        // Timer a has completed by 1 s, so deleting it returns false.
        Assert.False(mgr.DeleTimer(a));
        // This is the manual path that matches StartTimer: take a timer from the manager,
        // initialise it, hook its completion, register it, then start it.
        var c = mgr.GetTimer();
        c.Init(100);
        c.OnComplete = () => log.Add("c");
        mgr.AddTimer(c);
        c.Start();
        TestEnv.Run(0.15f);
        var d = mgr.StartTimer(100, -1, null, null, () => log.Add("d"));
        d.Start();
        // Timer d is deleted before any frame runs, so it never logs and ends in the Kill state.
        mgr.DeleAllTimer();
        TestEnv.Run(0.15f);
        Assert.Equal("start tick1 tick2 tick3 done c", string.Join(" ", log));
        Assert.Equal(ETimerStateType.Kill, d.State);

        // At 60 frames a second a second passes in 60 frames, and a completion may start a timer.
        log.Clear();
        var e = mgr.StartTimer(1000, -1, null, null, () => { log.Add("e"); mgr.StartTimer(1, -1, null, null, () => log.Add("f")).Start(); });
        var h = mgr.StartTimer(1000, -1, null, null, () => log.Add("h"));
        e.Start();
        h.Start();
        // Runs at most 62 frames of 1/60 s until something logs. Timers e and h have equal
        // durations and start together, so they complete in one frame, in start order.
        for (int i = 0; i < 62 && log.Count == 0; i++) Host.Frame(1 / 60f);
        Assert.Equal("e h", string.Join(" ", log));
        // Timer f was started inside e's completion and lasts only 1 ms, yet it completes on the
        // next frame and not the one that started it.
        Host.Frame(1 / 60f);
        Assert.Equal("e h f", string.Join(" ", log));
    }

    [Fact]
    public void Job21_AudioManagerMusicEffectsAndSettings()
    {
        _ = TestEnv.Server;
        var bg = MonoBehaviourSingleton<AudioManager>.Instance.GetComponent<AudioSource>();
        var success = AudioManager.Instance.AudioClipArray[2];
        AudioManager.PlayBackground("background");
        Assert.True(bg.isPlaying && bg.loop);
        Assert.Equal("background", bg.clip.name);
        AudioManager.PauseBackgroundAudio();
        Assert.False(bg.isPlaying);
        AudioManager.PlayBackground();
        Assert.True(bg.isPlaying);
        AudioManager.PlayBackground(success);
        Assert.Same(success, bg.clip);
        AudioManager.StopBackgroudAudio();
        Assert.False(bg.isPlaying);

        // Effects reuse a child source, so after two effects the count equals this value, or 1 if
        // there were no children.
        int sources = bg.transform.childCount;
        AudioManager.PlayAudioEffect("error");
        AudioSource fx = null;
        foreach (Transform t in bg.transform) if (t.GetComponent<AudioSource>().isPlaying) fx = t.GetComponent<AudioSource>();
        Assert.Equal("error", fx.clip.name);
        // By 0.75 s the error effect has ended, so its source is free for the next effect.
        TestEnv.Run(0.75f);
        Assert.False(fx.isPlaying);
        AudioManager.PlayAudioEffect(success);
        Assert.True(fx.isPlaying);
        Assert.Same(success, fx.clip);
        Assert.Equal(System.Math.Max(sources, 1), bg.transform.childCount);

        // Each setter changes the live source and stores the value under the PlayerPrefs key
        // checked below.
        AudioManager.SetAudioBackgroundVolumns(0.5f);
        AudioManager.SetAudioEffectVolumns(0.4f);
        AudioManager.SetAudioBackgroundPitch(1.5f);
        AudioManager.SetAudioEffectPitch(0.8f);
        Assert.Equal((0.5f, 1.5f, 0.4f, 0.8f), (bg.volume, bg.pitch, fx.volume, fx.pitch));
        Assert.Equal((0.5f, 1.5f, 0.4f, 0.8f), (PlayerPrefs.GetFloat("AudioBackgroundVolumns"), PlayerPrefs.GetFloat("AudioBackgroundPitch"),
            PlayerPrefs.GetFloat("AudioEffectVolumns"), PlayerPrefs.GetFloat("AudioEffectPitch")));
        AudioManager.SetAudioBackgroundVolumns(1);
        AudioManager.SetAudioEffectVolumns(1);
        AudioManager.SetAudioBackgroundPitch(1);
        AudioManager.SetAudioEffectPitch(1);
    }

    [Fact]
    public void Job22_TestComponentShowsTheGif()
    {
        _ = TestEnv.Server;
        var gif = new GameObject("Gif", typeof(RawImage), typeof(GifImage));
        var go = new GameObject("Test");
        // The GifImage is assigned while the object is inactive, so it is in place before
        // activation.
        go.SetActive(false);
        go.AddComponent<Test>().GifImage = gif.GetComponent<GifImage>();
        go.SetActive(true);
        var raw = gif.GetComponent<RawImage>();
        // Sampled every 0.05 s: a 32-wide frame, then another texture, then the first one again,
        // so the frames loop.
        TestEnv.Run(0.05f);
        var first = raw.texture;
        Assert.Equal(32, first.width);
        TestEnv.Run(0.05f);
        Assert.NotSame(first, raw.texture);
        TestEnv.Run(0.05f);
        Assert.Same(first, raw.texture);
        Object.Destroy(go);
        Object.Destroy(gif);
    }
}
