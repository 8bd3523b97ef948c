using System.Linq;
using Xunit;

// One short test a job of ../shared/JOBS.md, through the game as the Player runs it.
public class JobTests
{
    [Fact]
    public void Job01_StartShowsMainViewFilledFromTheServer()
    {
        using var g = new GameHost();
        var screen = g.Screen;
        Assert.Contains("WithdrawBtn [button]\n    Text \"￥0.00\"", screen);
        Assert.Contains("Number \"×3\"", screen);
        Assert.Contains("Text \"见习歌手\"\n    Character <32x32>", screen);
        Assert.Contains("StageImage <64x64>", screen);
        Assert.Contains("Member1\n          Character <32x32>", screen);
        Assert.Contains("UpgradeTip \"还差2关获得红包奖励\"", screen);
        Assert.Contains("♪ background (loop)", screen);
        Assert.Contains("[Pangolin] LoadExpressBannerAd", g.Log);
        Assert.Contains("[Jillion] SetRegister RYW True", g.Log);
        Assert.Contains("[MTA] TrackCustomKVEvent Purchase", g.Log);
        Assert.Equal(0, g.Player.RegisterRedbag);

        // The config refused at start: the main data is still drawn, and the config is asked again.
        TestEnv.Server.Refuse = route => route == "statusconfig";
        GameHost refused;
        try { refused = new GameHost(); } finally { TestEnv.Server.Refuse = null; }
        using (refused)
        {
            Assert.Contains("RedBoxView", refused.Screen);
            Assert.DoesNotContain("LoadingWidget", refused.Screen);
            refused.Click("MainView/StageImage");
            Assert.Contains("Name \"地下室\"", refused.Screen);
        }
    }
}
