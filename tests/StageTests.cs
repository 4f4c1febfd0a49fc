using System.Linq;
using Xunit;

// Jobs 17 to 28: every stage plays to each of its endings and to its clear.
public class StageTests
{
    readonly Play play = new Play { settings = "SKIP_OPENING=1 SKIP_MSG=1" };

    public const string Stage6Clear = "tap Food;tap ItemGetPanel;drag Item1 Shoujo;tap Shoujo;tap Option2;tap ItemGetPanel;"
        + "tap RightBtn;drag Item1 Yadoya;tap Option1;tap Option2;tap Seiken";

    // Starts the stage from the title with the stages before it cleared, then plays the commands.
    public string[] Stage(int number, string commands)
    {
        play.Saved(("ClearedStageNumber", number - 1));
        return Play.Lines("tap StartBtn", "tap StageBtn" + number, commands.Split(';'), "look");
    }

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
    public void StageIsCleared(int number, string commands)
    {
        play.Run(Stage(number, commands));
        Assert.Contains($"StageClearStageNumberLabel \"{number}剣め\"", play.Screen);
        Assert.Equal(number, play.Prefs["ClearedStageNumber"]);
    }

    [Theory]
    [InlineData(1, Ends.EndType.SLIME_TUYOI, "tap MaouSlime")]
    [InlineData(2, Ends.EndType.SLIME_POISON, "tap Girl;tap ItemGetPanel;drag Item1 PoisonSlime#1;tap PoisonSlime#1;tap PoisonSlime#1")]
    [InlineData(3, Ends.EndType.SLIME_POISON, "tap Bukiya;tap ItemGetPanel;drag Item1 PoisonSlime#1;tap PoisonSlime#2")]
    [InlineData(3, Ends.EndType.NISE_SEIKEN, "tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;tap Coin#1;tap ItemGetPanel;"
        + "drag Item1 Bukiya;drag Item1 Bukiya;drag Item1 Bukiya;tap Option1;tap BukiyaSeiken;tap ItemGetPanel")]
    [InlineData(4, Ends.EndType.WAKARERO, "tap RightBtn;tap Helm;tap Option1")]
    [InlineData(4, Ends.EndType.ROLICON, "tap RightBtn;tap Helm;tap Option2")]
    [InlineData(4, Ends.EndType.SWORD_TATE, "tap Sword;tap ItemGetPanel;tap RightBtn;tap Helm;tap Option3;tap ItemGetPanel;tap RightBtn;tap Option1")]
    [InlineData(4, Ends.EndType.HELM_KEN, "tap Sword;tap ItemGetPanel;tap RightBtn;tap Helm;tap Option3;tap ItemGetPanel;tap RightBtn;tap Option2;tap Option1")]
    [InlineData(5, Ends.EndType.DARK_ELF, "tap ElfOsa;tap Option1;tap RightBtn;tap DaElfOsa;tap Option1")]
    [InlineData(6, Ends.EndType.HOUTI, "tap Shoujo;tap Option1")]
    [InlineData(6, Ends.EndType.HENTAI, "tap Food;tap ItemGetPanel;drag Item1 Shoujo;tap Shoujo;tap Option2;tap ItemGetPanel;"
        + "tap RightBtn;tap Yadoya;drag Item1 Yadoya;tap Option1;tap Option1")]
    public void EndingIsReachedAndSaved(int number, Ends.EndType end, string commands)
    {
        play.Run(Stage(number, commands));
        Assert.Contains($"GameOverStageNumberLabel \"{number}剣め\"", play.Screen);
        Assert.Equal(new[] { "End-" + new Ends().Get(end).title }, play.Prefs.Keys.Where(k => k.StartsWith("End-")));
    }
}
