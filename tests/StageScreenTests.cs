/*
 * Checks the stage screen end to end by running the built game in a new process through Play and
 * matching what its look commands and other output print. Stage and Pick build the command lists
 * that open a stage and collect an item, and most tests pass SKIP_OPENING and SKIP_MSG to the game
 * as environment variables.
 */
using System.Linq;
using Xunit;

// The stage screen: items, views, the stage menu, endings, stage clear, share and ads.
public class StageScreenTests
{
    /// <summary>
    /// xUnit builds a new test object per test, so each test gets its own Play and an empty data
    /// folder with no saved progress.
    /// </summary>
    readonly Play play = new Play { settings = "SKIP_OPENING=1 SKIP_MSG=1" };

    /// <summary>
    /// Stages above 1 are unlocked first, so Stage(3, Pick("Coin#1")) gives tap EnableAllStages,
    /// tap StartBtn, tap StageBtn3, tap Coin#1, tap ItemGetPanel.
    /// </summary>
    static string[] Stage(int number, params object[] commands)
    {
        return Play.Lines(number > 1 ? new[] { "tap EnableAllStages" } : new string[0], "tap StartBtn", "tap StageBtn" + number, commands);
    }

    static string[] Pick(string name) { return new[] { "tap " + name, "tap ItemGetPanel" }; }

    [Fact]
    public void ItemsArePickedUpUsedOnTheirTargetAndDroppedWithX()
    {
        // Three coins fill Item1 to Item3; once one is given to Marchant and Item2 is dropped with
        // its X, the last look must still show a coin in Item1 and no Item2.
        play.Run(Stage(1, "tap Coin#1", "look", "tap ItemGetPanel", Pick("Coin#1"), Pick("Coin#1"), "look",
            "drag Item1 Marchant", "tap Item2/X", "look"));
        Assert.Contains("ItemGetPanelImage [coinDef]", play.output);
        Assert.Contains("Item3 [coinDef] [drag]", play.output);
        Assert.Contains("Item1 [coinDef] [drag]", play.Screen);
        Assert.DoesNotContain("Item2", play.Screen);
    }

    [Fact]
    public void WrongItemStaysInItsSlot()
    {
        play.Run(Stage(3, Pick("Coin#1"), "drag Item1 Girl", "look"));
        Assert.Contains("Item1 [coinDef] [drag]", play.Screen);
    }

    [Fact]
    public void ArrowsShowOnlyWhereThereIsAView()
    {
        // The four looks are the first view, one step right, two steps right and one back left;
        // the first must have no LeftBtn and the third no RightBtn.
        play.Run(Stage(4, "look", "tap RightBtn", "look", "tap RightBtn", "look", "tap LeftBtn", "look"));
        var looks = play.Looks;
        Assert.DoesNotContain("LeftBtn", looks[0]);
        Assert.Contains("RightBtn [tap]", looks[0]);
        Assert.Contains("Helm [tap]", looks[1]);
        Assert.Contains("LeftBtn [tap]", looks[1]);
        Assert.Contains("RightBtn [tap]", looks[1]);
        Assert.DoesNotContain("RightBtn", looks[2]);
        Assert.Contains("Bouguya [tap]", looks[3]);
    }

    [Fact]
    public void StageMenuGivesUpAndGoesBackToTheTitle()
    {
        play.Run(Stage(1, "tap HumbergerMenuBtn", "tap EndBtn", "look", "tap RetryBtn", "tap HumbergerMenuBtn", "tap TopBtn", "look"));
        Assert.Contains("GameOverStageNumberLabel \"1剣め\"", play.output);
        Assert.Contains("StartBtn [tap]", play.Screen);
        Assert.Contains("music: titleBGM", play.Screen);
    }

    [Fact]
    public void RetryPutsTheStageBackAsItStarted()
    {
        // Tapping Slime#1 removes Slime#3; the retry must bring it back with its normal sprite,
        // along with Coin#4, and leave no Item1.
        play.Run(Stage(1, Pick("Coin#1"), "tap Slime#1", "look", "tap HumbergerMenuBtn", "tap RetryBtn", "look"));
        Assert.DoesNotContain("Slime#3", play.Looks[0]);
        Assert.Contains("Slime#3 [normalSlimeSprite] [tap]", play.Screen);
        Assert.Contains("Coin#4 [tap]", play.Screen);
        Assert.DoesNotContain("Item1", play.Screen);
    }

    [Fact]
    public void EndingShowsItsNumberSavesItAndSharesFromTheGameOverView()
    {
        // Only SKIP_OPENING is set here, so the ending's message with its number reaches the
        // output.
        play.settings = "SKIP_OPENING=1";
        play.Run(Stage(2, "tap PoisonSlime#1", "tap NovelBtnFilter", "look", "tap NovelBtnFilter", "look", "tap ShareBtn"));
        Assert.Contains("MsgText \"END No.2\\n毒スライム\"", play.output);
        Assert.Equal(1, play.Prefs["End-毒スライム"]);
        Assert.Contains("GameOverStageNumberLabel \"2剣め\"", play.Screen);
        Assert.Contains("share on Twitter: \"勇者が魔王に聖剣隠された！ - 脱出ゲーム\\niOS", play.output);
        Assert.Contains("with sukusyo.png: Success", play.output);
    }

    [Fact]
    public void EveryFourthEndingShowsAnInterstitial()
    {
        var ending = new[] { "tap MaouSlime", "tap RetryBtn" };
        play.Run(Stage(1, ending, ending, ending, "look", ending));
        // Splitting on the look separates the output of the first three endings from that of the
        // fourth, so the interstitial must come on the fourth only.
        var beforeAndAfterTheLook = play.output.Split("> look");
        Assert.DoesNotContain("interstitial", beforeAndAfterTheLook[0]);
        Assert.Contains("ad: interstitial shown", beforeAndAfterTheLook[1]);
    }

    [Fact]
    public void NewOpeningPanelShowsWhenOnlyTrueEndIsLeftAndOnlyOnce()
    {
        play.Saved(Play.SeenAllBut(Ends.EndType.SLIME_TUYOI, Ends.EndType.TRUE));
        // Every ending but SLIME_TUYOI and TRUE is saved as seen; the panel must show at the first
        // MaouSlime ending, go once tapped, and not come back at the same ending after a retry.
        play.Run(Stage(1, "tap MaouSlime", "look", "tap NewOpPanel", "look", "tap RetryBtn", "tap MaouSlime", "look"));
        var looks = play.Looks;
        Assert.Contains("NewOpPanel [tap]", looks[0]);
        Assert.DoesNotContain("NewOpPanel", looks[1]);
        Assert.DoesNotContain("NewOpPanel", looks[2]);
        Assert.Contains("GameOverView", looks[2]);
        Assert.Equal(1, play.Prefs["AllEnd"]);
    }

    [Fact]
    public void ReviewPanelShowsOnTheFirstClearOfStageSixOnly()
    {
        // With ClearedStageNumber saved as 5, StageBtn6 is tapped without EnableAllStages;
        // clearing twice checks that the review panel shows on the first clear and not on the
        // second.
        play.Saved(("ClearedStageNumber", 5));
        var clear = StageTests.Stage6Clear.Split(';');
        play.Run(Play.Lines("tap StartBtn", "tap StageBtn6", clear, "look", "tap ReviewOk", "tap RetryBtn", clear, "look", "tap NextStageBtn", "look"));
        var looks = play.Looks;
        Assert.Contains("StageClearSeiken [seikenSprites[5]]", looks[0]);
        Assert.Contains("ReviewOk [tap]", looks[0]);
        Assert.Contains("open URL: https://app.example/android", play.output);
        Assert.Contains("StageClearStageNumberLabel \"6剣め\"", looks[1]);
        Assert.DoesNotContain("Review", looks[1]);
        Assert.Equal(6, play.Prefs["ClearedStageNumber"]);
        Assert.Contains("Odoriko", play.Screen);
    }
}
