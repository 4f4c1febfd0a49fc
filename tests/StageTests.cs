/*
 * Drives each stage from the title through Play. Stage seeds ClearedStageNumber as one less than
 * the stage, plus any extra saved pairs. It then taps StartBtn and the stage button, runs the
 * semicolon-separated moves and ends with look. StageIsCleared checks the clear label and the
 * raised stage number, and EndingIsReachedAndSaved checks the game-over label and that exactly one
 * End- key was written. The stage-12 facts cover sword order, the obey choice and the AllEnd flag.
 * xUnit builds a new class instance for each test case, so every case gets its own play.
 */
using System.Linq;
using Xunit;

// Every stage plays to each of its endings and to its clear.
public class StageTests
{
    /// <summary>
    /// This settings string applies to every run in this class; StartTests uses a plain Play and
    /// taps through the opening itself.
    /// </summary>
    readonly Play play = new Play { settings = "SKIP_OPENING=1 SKIP_MSG=1" };

    /// <summary>
    /// Shares its first seven moves with the stage 6 HENTAI ending case below. From there this
    /// script drags Item1 to Yadoya without tapping Yadoya first, and after Option1 picks Option2
    /// and taps Seiken instead of picking Option1.
    /// </summary>
    public const string Stage6Clear = "tap Food;tap ItemGetPanel;drag Item1 Shoujo;tap Shoujo;tap Option2;tap ItemGetPanel;"
        + "tap RightBtn;drag Item1 Yadoya;tap Option1;tap Option2;tap Seiken";

    /// <summary>
    /// Drags Ken1 to Ken10 onto Maou in ascending order. It has no trailing semicolon, so callers
    /// join further moves with ";".
    /// </summary>
    const string Swords = "drag Ken1 Maou;drag Ken2 Maou;drag Ken3 Maou;drag Ken4 Maou;drag Ken5 Maou;"
        + "drag Ken6 Maou;drag Ken7 Maou;drag Ken8 Maou;drag Ken9 Maou;drag Ken10 Maou";

    // Starts the stage from the title with the stages before it cleared, then plays the commands.
    public string[] Stage(int number, string commands, params (string, int)[] saved)
    {
        // The cleared number is appended after the caller's pairs, so Stage(12, ...) saves 11 and
        // Stage(1, ...) saves 0, leaving that stage's button as the highest one open.
        play.Saved(saved.Append(("ClearedStageNumber", number - 1)).ToArray());
        // The moves are split on ';', so an empty segment from a doubled or trailing semicolon
        // would become an empty command in the script. The closing look captures the final screen
        // for the assertions.
        return Play.Lines("tap StartBtn", "tap StageBtn" + number, commands.Split(';'), "look");
    }

    /// <summary>
    /// Each case pairs a stage number with moves that clear it. For stage 3 the screen must show
    /// the label "3剣め", and ClearedStageNumber must rise from the seeded 2 to 3.
    /// </summary>
    [Theory]
    [InlineData(1, "tap Slime#1;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;"
        + "drag Item1 Marchant;drag Item1 Marchant;drag Item1 Marchant;drag Item1 Marchant;tap Sword")]
    [InlineData(2, "tap Girl;tap ItemGetPanel;drag Item1 PoisonSlime#1;tap PoisonSlime#1;drag Item1 PoisonSlime#1;tap PoisonSlime#1;"
        + "drag Item1 PoisonSlime#1;tap PoisonSlime#1;tap Gedoku;tap ItemGetPanel;drag Item2 Girl;tap Girl;tap Seiken")]
    [InlineData(3, "tap Bukiya;tap ItemGetPanel;drag Item1 Girl;drag Item1 PoisonSlime#1;tap PoisonSlime#1;drag Item1 PoisonSlime#1;tap PoisonSlime#1;"
        + "tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;drag Item1 Bukiya;drag Item1 Bukiya;drag Item1 Bukiya;"
        + "tap Option2;tap ItemGetPanel;drag Item1 Girl;tap Girl;tap Seiken")]
    [InlineData(4, "tap Bukiya;tap Option1;tap Sword;tap ItemGetPanel;tap RightBtn;tap Bouguya;tap Option3;tap Helm;tap Option3;tap ItemGetPanel;"
        + "tap RightBtn;tap Option2;tap Option2;tap Seiken")]
    [InlineData(5, "tap Elf1;tap ElfOsa;tap Option2;tap Option1;tap RightBtn;tap DaElf3;tap DaElfOsa;tap Option2;tap ItemGetPanel;tap LeftBtn;drag Item1 ElfOsa")]
    [InlineData(7, "tap Nondakure;tap Nondakure;tap ItemGetPanel;tap RightBtn;tap Maid;tap Option1;drag Item1 Maid;tap ItemGetPanel;tap LeftBtn;"
        + "drag Item1 Odoriko;tap Odoriko;tap Option2;tap Hansu;tap ItemGetPanel;drag Item1 Odoriko")]
    [InlineData(8, "tap Hi;tap Kaze;tap Mizuumi;tap Ken;tap ItemGetPanel;tap RightBtn;tap Maid;tap Option2;drag Item1 Maid;tap ItemGetPanel;tap LeftBtn;"
        + "drag Item1 Mizuumi;tap Option4")]
    [InlineData(9, "tap Murabito1;tap Sontyou;tap Option1;tap Ken;tap ItemGetPanel;tap RightBtn;tap Kushina;drag Item1 Takeru;tap LeftBtn;"
        + "tap Nondakure;tap ItemGetPanel;drag Item1 Sontyou")]
    [InlineData(10, "tap Monban;tap OnnaKishi;tap Option1;tap ItemGetPanel;tap Mon;drag Item1 Monban;tap Option2;tap Option2;tap Mon")]
    [InlineData(11, "tap Waiban;tap Maken;tap Option2;tap Option2;tap ItemGetPanel")]
    public void StageIsCleared(int number, string commands)
    {
        play.Run(Stage(number, commands));
        Assert.Contains($"StageClearStageNumberLabel \"{number}剣め\"", play.Screen);
        Assert.Equal(number, play.Prefs["ClearedStageNumber"]);
    }

    /// <summary>
    /// Each case is a stage, the EndType expected, and the moves. Several stages have scripts that
    /// share a prefix and differ only in the last choice, e.g. stage 8's YOKUBUKAI,
    /// CHOTTO_YOKUBUKAI and OMITOOSHI end on Option1, Option2 and Option3.
    /// </summary>
    [Theory]
    [InlineData(1, Ends.EndType.SLIME_TUYOI, "tap MaouSlime")]
    [InlineData(3, Ends.EndType.SLIME_POISON, "tap Bukiya;tap ItemGetPanel;drag Item1 PoisonSlime#1;tap PoisonSlime#2")]
    [InlineData(3, Ends.EndType.NISE_SEIKEN, "tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;"
        + "drag Item1 Bukiya;drag Item1 Bukiya;drag Item1 Bukiya;tap Option1;tap BukiyaSeiken;tap ItemGetPanel")]
    [InlineData(4, Ends.EndType.WAKARERO, "tap RightBtn;tap Helm;tap Option1")]
    [InlineData(4, Ends.EndType.ROLICON, "tap RightBtn;tap Helm;tap Option2")]
    [InlineData(4, Ends.EndType.SWORD_TATE, "tap Sword;tap ItemGetPanel;tap RightBtn;tap Helm;tap Option3;tap ItemGetPanel;tap RightBtn;tap Option1")]
    [InlineData(4, Ends.EndType.HELM_KEN, "tap Sword;tap ItemGetPanel;tap RightBtn;tap Helm;tap Option3;tap ItemGetPanel;tap RightBtn;tap Option2;tap Option1")]
    [InlineData(5, Ends.EndType.DARK_ELF, "tap ElfOsa;tap Option1;tap RightBtn;tap DaElfOsa;tap Option1")]
    [InlineData(6, Ends.EndType.HOUTI, "tap Shoujo;tap Option1")]
    [InlineData(7, Ends.EndType.OSAWARI, "tap Odoriko")]
    [InlineData(7, Ends.EndType.RAMIA_NIKKI, "tap Nikki;tap ItemGetPanel")]
    [InlineData(7, Ends.EndType.MAOU, "tap RightBtn;tap Maou")]
    [InlineData(7, Ends.EndType.MAID_KOWAI, "tap RightBtn;tap Maid;tap Option2")]
    [InlineData(8, Ends.EndType.KITANAI_KEN, "tap Ken;tap ItemGetPanel;drag Item1 Mizuumi")]
    [InlineData(8, Ends.EndType.JAMA, "tap Ken;tap ItemGetPanel;tap RightBtn;drag Item1 Maid")]
    [InlineData(8, Ends.EndType.NANPA, "tap RightBtn;tap Maid;tap Option1")]
    [InlineData(8, Ends.EndType.YOKUBUKAI, "tap Ken;tap ItemGetPanel;tap RightBtn;tap Maid;tap Option2;drag Item1 Maid;tap ItemGetPanel;tap LeftBtn;drag Item1 Mizuumi;tap Option1")]
    [InlineData(8, Ends.EndType.CHOTTO_YOKUBUKAI, "tap Ken;tap ItemGetPanel;tap RightBtn;tap Maid;tap Option2;drag Item1 Maid;tap ItemGetPanel;tap LeftBtn;drag Item1 Mizuumi;tap Option2")]
    [InlineData(8, Ends.EndType.OMITOOSHI, "tap Ken;tap ItemGetPanel;tap RightBtn;tap Maid;tap Option2;drag Item1 Maid;tap ItemGetPanel;tap LeftBtn;drag Item1 Mizuumi;tap Option3")]
    [InlineData(9, Ends.EndType.METUBOU, "tap RightBtn;tap Takeru;tap Option1")]
    [InlineData(9, Ends.EndType.OROCHI_SIHAI, "tap Nondakure;tap ItemGetPanel;drag Item1 Sontyou")]
    [InlineData(10, Ends.EndType.MONBAN_KEKKON, "tap OnnaKishi;tap Option2")]
    [InlineData(10, Ends.EndType.kUKKORO, "tap OnnaKishi;tap Option1;tap ItemGetPanel;drag Item1 Monban;tap Option1")]
    [InlineData(10, Ends.EndType.MONBAN_KONOMI, "tap OnnaKishi;tap Option1;tap ItemGetPanel;drag Item1 Monban;tap Option2;tap Option1")]
    [InlineData(11, Ends.EndType.WAIBAN, "tap Maken;tap Option1")]
    [InlineData(11, Ends.EndType.USO, "tap Maken;tap Option2;tap Option1")]
    [InlineData(12, Ends.EndType.HIKIKOMORI, Swords + ";tap Option2")]
    [InlineData(6, Ends.EndType.HENTAI, "tap Food;tap ItemGetPanel;drag Item1 Shoujo;tap Shoujo;tap Option2;tap ItemGetPanel;"
        + "tap RightBtn;tap Yadoya;drag Item1 Yadoya;tap Option1;tap Option1")]
    public void EndingIsReachedAndSaved(int number, Ends.EndType end, string commands)
    {
        play.Run(Stage(number, commands));
        Assert.Contains($"GameOverStageNumberLabel \"{number}剣め\"", play.Screen);
        // Stage seeds no End- key, so requiring the filtered keys to equal just "End-" plus the
        // title from Ends.Get shows this ending was recorded and no other.
        Assert.Equal(new[] { "End-" + new Ends().Get(end).title }, play.Prefs.Keys.Where(k => k.StartsWith("End-")));
    }

    [Fact]
    public void SwordsInOrderBeatTheDemonKingAndNormalEndSavesStageTwelve()
    {
        // Three looks are taken: before any move, after dragging Ken2 out of order, and after all
        // ten swords in order. Ken2 must still be listed as draggable after the early drag.
        play.Run(Stage(12, "look;drag Ken2 Maou;look;" + Swords + ";look;tap Option1"));
        var looks = play.Looks;
        // Without SHOW_DEBUG_MENU there is no SkipBtn; the next two tests add that setting and tap
        // it.
        Assert.DoesNotContain("SkipBtn", looks[0]);
        Assert.Contains("Ken2 [drag]", looks[1]);
        Assert.Contains("Option2 [tap]", looks[2]);
        // Option3 must be absent here because AllEnd is not saved; the next test seeds AllEnd=1
        // and expects Option3 to be tappable.
        Assert.DoesNotContain("Option3", looks[2]);
        Assert.Contains("EndLabel \"NORMAL END\"", play.Screen);
        Assert.Contains("InfoPanel [tap]", play.Screen);
        Assert.Equal(12, play.Prefs["ClearedStageNumber"]);
        Assert.Equal(1, play.Prefs["End-NORMAL END"]);
    }

    [Fact]
    public void ObeyIsOfferedOnceAllEndIsSavedAndLeadsToTrueEnd()
    {
        // Settings are appended with a leading space so the earlier keys stay separate.
        play.settings += " SHOW_DEBUG_MENU=1";
        play.Run(Stage(12, "tap SkipBtn;look;tap Option3", ("AllEnd", 1)));
        Assert.Contains("Option3 [tap]", play.Looks[0]);
        Assert.Contains("EndLabel \"TRUE END\"", play.Screen);
        Assert.Equal(1, play.Prefs["End-TRUE END"]);
    }

    [Fact]
    public void NormalEndShowsTheNewOpeningPanelWhenOnlyTrueEndIsLeft()
    {
        play.settings += " SHOW_DEBUG_MENU=1";
        // The save is seeded through Play.SeenAllBut with NORMAL and TRUE excluded. Reaching the
        // normal end with Option1 must then set AllEnd and show NewOpPanel in place of InfoPanel.
        play.Run(Stage(12, "tap SkipBtn;tap Option1", Play.SeenAllBut(Ends.EndType.NORMAL, Ends.EndType.TRUE)));
        Assert.Contains("NewOpPanel [tap]", play.Screen);
        Assert.DoesNotContain("InfoPanel", play.Screen);
        Assert.Equal(1, play.Prefs["AllEnd"]);
    }
}
