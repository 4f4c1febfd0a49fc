/*
 * Runs Play with default settings, so the opening is not skipped. One test checks what a fresh
 * start logs, writes and hides, and the other taps through the opening, then runs again on the
 * same save.
 */
using System.IO;
using Xunit;

// The first start, the opening, and a later start.
public class StartTests
{
    readonly Play play = new Play();

    [Fact]
    public void FirstStartSavesTheShareImageRequestsTheBannerAndHidesLoading()
    {
        play.Run("look");
        Assert.Contains("ad: SmartBanner banner shown at Bottom", play.output);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(play.data, "sukusyo.png"))[..4]);
        Assert.DoesNotContain("Loading", play.Screen);
    }

    [Fact]
    public void OpeningPlaysOnceThenStageOneStarts()
    {
        play.Run(Play.Lines("look", Play.Taps(16), "look"));
        Assert.Contains("music: bossBGM", play.output);
        Assert.Equal(1, play.Prefs["OpMita"]);
        Assert.Contains("MaouSlime [tap]", play.Screen);
        Assert.Contains("うぅん･･･ここはどこだ？", play.Screen);

        // This second Run on the same play sees OpMita already saved, so the title shows instead
        // of the opening text.
        play.Run("look");
        Assert.Contains("StartBtn [tap]", play.Screen);
        Assert.DoesNotContain("MsgText", play.Screen);
    }
}
