/*
 * Tests App's saving of the cleared stage and of seen endings, and Ends.AllowNewOp, on an App
 * added to an inactive GameObject in this process. The constructor points PlayerPrefs at a temp
 * folder for this process, empties them and resets App's static progress, because xUnit makes a
 * new instance per test while statics outlive it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// App's saved state and Ends.AllowNewOp, called on the real scripts in this process.
public class SaveTests
{
    readonly App app;

    public SaveTests()
    {
        Environment.SetEnvironmentVariable("DATA_PATH", Path.Combine(Path.GetTempPath(), "save-tests-" + Environment.ProcessId));
        PlayerPrefs.DeleteAll();
        var go = new GameObject("App");
        go.SetActive(false);
        app = go.AddComponent<App>();
        app.sources = new[] { go.AddComponent<AudioSource>(), go.AddComponent<AudioSource>() };
        app.ends = new Ends();
        App.clearedStageNumber = 0;
        foreach (Ends.EndType endType in Enum.GetValues(typeof(Ends.EndType))) App.endStatuses[endType] = false;
    }

    /// <summary>
    /// With no arguments every ending counts as seen.
    /// </summary>
    static void SeeAllBut(params Ends.EndType[] unseen)
    {
        foreach (Ends.EndType endType in Enum.GetValues(typeof(Ends.EndType)))
            App.endStatuses[endType] = Array.IndexOf(unseen, endType) < 0;
    }

    [Fact]
    public void NewOpeningIsAllowedOnlyWhenEveryEndingButTheLastIsSeen()
    {
        SeeAllBut();
        Assert.True(app.ends.AllowNewOp());
        SeeAllBut(Ends.EndType.TRUE);
        Assert.True(app.ends.AllowNewOp());
        SeeAllBut(Ends.EndType.HIKIKOMORI);
        Assert.False(app.ends.AllowNewOp());
    }

    [Fact]
    public void ClearedStageOnlyRises()
    {
        // The lower stage 2 must change neither the static value nor the saved one.
        app.SaveClearedStage(3);
        app.SaveClearedStage(2);
        Assert.Equal(3, App.clearedStageNumber);
        Assert.Equal(3, PlayerPrefs.GetInt("ClearedStageNumber"));
    }

    [Fact]
    public void AnEndingIsSavedOnce()
    {
        app.SaveEnd(Ends.EndType.MAOU);
        // A second save of the same ending, here with false, must leave it seen and its saved key,
        // End- plus the ending's title, at 1.
        app.SaveEnd(Ends.EndType.MAOU, false);
        Assert.True(App.endStatuses[Ends.EndType.MAOU]);
        Assert.Equal(1, PlayerPrefs.GetInt("End-魔王の踊り"));
    }
}
