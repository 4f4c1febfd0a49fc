/*
 * Exercises the title and its side screens through Play with the opening skipped. Tests add
 * settings such as SKIP_MSG, PLATFORM or PROMO_DIR by appending them with a leading space, and
 * seed saves with Saved before the first Run. Logged events such as music, opened URLs and banners
 * are read from play.output, the current screen from play.Screen, earlier looks from play.Looks,
 * and saved values from play.Prefs.
 */
using System.IO;
using Xunit;

// The title screen, promo icons, stage select, the opening again, settings, the endings gallery
// and the debug helpers.
public class TitleTests
{
    readonly Play play = new Play { settings = "SKIP_OPENING=1" };

    [Fact]
    public void TitleSlidesToStageSelectAndBack()
    {
        play.Run("look", "tap StartBtn", "look");
        Assert.Contains("MiKuria", play.output);
        Assert.Contains("music: titleBGM", play.output);
        Assert.Contains("StageBtn1 [tap]", play.Screen);
        play.Run("tap StartBtn", "tap TopBtn", "look");
        Assert.Contains("StartBtn [tap]", play.Screen);
    }

    [Fact]
    public void TitleShowsAfterKuriaOnceTrueEndIsSeen()
    {
        play.Saved(("End-TRUE END", 1));
        play.Run("look");
        Assert.Contains("AfterKuria", play.Screen);
        Assert.DoesNotContain("MiKuria", play.Screen);
    }

    [Theory]
    [InlineData("Android", "https://play.google.com/store/apps/details?id=com.example.app")]
    [InlineData("IPhonePlayer", "https://itunes.apple.com/jp/app/id10000000")]
    public void PromoIconsOpenTheStoreLinkOfThePlatform(string platform, string link)
    {
        // The platform setting alone selects which store link the tapped JisyaAd3 icon must log;
        // JisyaAd4 must not appear at all.
        play.settings += " PLATFORM=" + platform;
        play.Run("look", "tap JisyaAd3");
        Assert.Contains("JisyaAd3 [app", play.Screen);
        Assert.DoesNotContain("JisyaAd4", play.Screen);
        Assert.Contains("open URL: " + link, play.output);
    }

    [Fact]
    public void MalformedPromoListLeavesEverySlotHidden()
    {
        var promo = Directory.CreateDirectory(Path.Combine(play.data, "promo", "zisya"));
        // Writes a truncated app.xml into promo/zisya, so the run must still complete and show no
        // JisyaAd slot at all.
        File.WriteAllText(Path.Combine(promo.FullName, "app.xml"), "<apps><app image=");
        play.settings += " PROMO_DIR=" + Path.Combine(play.data, "promo");
        play.Run("look");
        Assert.DoesNotContain("JisyaAd", play.Screen);
    }

    [Theory]
    [InlineData(1, "hanyouBGM", "MaouSlime")]
    [InlineData(9, "sabisiiMuraBGM", "Sontyou")]
    [InlineData(12, "bossBGM", "Maou [drop]")]
    public void StageButtonStartsItsStageWithItsMusic(int stage, string music, string shown)
    {
        play.settings += " SKIP_MSG=1";
        // With 11 cleared, every button up to StageBtn12 is open, so each case can start its stage
        // and check its music and one object on screen.
        play.Saved(("ClearedStageNumber", 11));
        play.Run("tap StartBtn", "tap StageBtn" + stage, "look");
        Assert.Contains("music: " + music, play.Screen);
        Assert.Contains(shown, play.Screen);
    }

    [Fact]
    public void StageButtonPastTheClearedStageIsDimmedAndDoesNothing()
    {
        // On a fresh save StageBtn2 is past the cleared stage: it is logged as off, drawn at a=0.2
        // and marked "tap off", while StageBtn1 stays tappable.
        play.Run("tap StartBtn", "tap StageBtn2", "look");
        Assert.Contains("StageBtn2 is off", play.output);
        Assert.Contains("StageBtn2 a=0.2 [tap off]", play.Screen);
        Assert.Contains("StageBtn1 [tap]", play.Screen);
    }

    [Fact]
    public void OpeningReplaysFromTheTitle()
    {
        play.Run(Play.Lines("tap OpeningBtn", "look", Play.Taps(16), "look"));
        Assert.Contains("music: bossBGM", play.output);
        Assert.Contains("StartBtn [tap]", play.Screen);
        Assert.Contains("music: titleBGM at volume 0.34", play.Screen);
    }

    [Fact]
    public void SoundOffSilencesBothSourcesAndStaysOffAfterARestart()
    {
        play.Run("tap SettingBtn", "tap OffBtn", "tap CloseBtn", "look");
        Assert.Contains("music: titleBGM at volume 0", play.Screen);
        Assert.Contains("sound: closeBtnSE at volume 0", play.Screen);
        Assert.DoesNotContain("OnBtn", play.Screen);
        // Sound off is saved as -1, and the next test expects 1 after turning it on.
        Assert.Equal(-1, play.Prefs["EnabledAudio"]);
        play.Run("look");
        // The trailing newline makes this match exactly volume 0, not a longer value such as 0.34
        // that starts with the same text, after the second Run.
        Assert.Contains("music: titleBGM at volume 0\n", play.Screen);
    }

    [Fact]
    public void SoundOnFromTheStageMenu()
    {
        play.settings += " SKIP_MSG=1";
        play.Saved(("EnabledAudio", -1));
        play.Run("tap StartBtn", "tap StageBtn1", "tap HumbergerMenuBtn", "tap SettingBtn", "tap OnBtn", "look");
        Assert.Contains("music: hanyouBGM at volume 0.34", play.Screen);
        Assert.Contains("sound: posiBtnSE at volume 0.9", play.Screen);
        Assert.Equal(1, play.Prefs["EnabledAudio"]);
    }

    [Fact]
    public void GalleryShowsSeenTitlesAndHidesTheOthers()
    {
        play.Saved(("End-毒スライム", 1));
        play.Run("tap EndsBtn", "look", "tap CloseEndsBtn", "look");
        var gallery = play.Looks[0];
        // Only End-毒スライム is saved, so Text#2 shows that title with nothing after the quote. Text#1
        // shows "？？？" at a=0.4, and the list reaches NumberLabel#30.
        Assert.Contains("NumberLabel#2 \"No.2\"", gallery);
        Assert.Contains("Text#2 \"毒スライム\"\n", gallery);
        Assert.Contains("Text#1 \"？？？\" a=0.4", gallery);
        Assert.Contains("NumberLabel#30 \"No.30\"", gallery);
        Assert.DoesNotContain("EndsScreen", play.Screen);
    }

    [Fact]
    public void DebugHelpersUnlockStagesMarkEndingsAndDeleteTheSave()
    {
        play.Run("tap EnableAllStages", "tap TestSaveEnd", "tap StartBtn", "look");
        Assert.Contains("StageBtn12 [tap]", play.Screen);
        // After the helpers, Prefs must hold 28 keys plus one more, and End-TRUE END must not be
        // among them.
        Assert.Equal(28, play.Prefs.Count - 1);
        Assert.False(play.Prefs.ContainsKey("End-TRUE END"));
        play.Run("tap DeleteSaveData", "look");
        Assert.Equal(new[] { "EnabledAudio" }, play.Prefs.Keys);
        // Splitting the output on "banner shown" gives one more piece than matches, so this
        // requires exactly two banner logs across both runs.
        Assert.Equal(2, play.output.Split("banner shown").Length - 1);
        Assert.Contains("StartBtn [tap]", play.Screen);
    }
}
