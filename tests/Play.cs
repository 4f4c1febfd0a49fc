using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

// Runs the game as the README's start does, typing commands into its player.
class Play
{
    public readonly string data = Directory.CreateTempSubdirectory("play-").FullName;
    public string settings = "";
    public string output;

    // Runs one start of the game with the commands, one a line; returns what it printed.
    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["DATA_PATH"] = data;
        foreach (var setting in settings.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            start.Environment[setting.Split('=')[0]] = setting.Split('=')[1];
        using var game = Process.Start(start);
        game.StandardInput.Write(string.Join("\n", commands) + "\n");
        game.StandardInput.Close();
        output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        return output;
    }

    public static string[] Taps(int count, string name = "NovelBtnFilter")
    {
        return Enumerable.Repeat("tap " + name, count).ToArray();
    }

    // The commands given one by one or in arrays, in order.
    public static string[] Lines(params object[] parts)
    {
        return parts.SelectMany(p => p is string line ? new[] { line } : Lines(((System.Collections.IEnumerable)p).Cast<object>().ToArray())).ToArray();
    }

    // Saves these values as an earlier start would have.
    public void Saved(params (string key, int value)[] values)
    {
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), JsonSerializer.Serialize(values.ToDictionary(v => v.key, v => v.value)));
    }

    // The saved values of every ending seen but these.
    public static (string, int)[] SeenAllBut(params Ends.EndType[] unseen)
    {
        var ends = new Ends();
        return System.Enum.GetValues<Ends.EndType>().Except(unseen).Select(e => ("End-" + ends.Get(e).title, 1)).ToArray();
    }

    public Dictionary<string, int> Prefs
    {
        get { return JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))); }
    }

    // What each "look" printed, in order.
    public string[] Looks
    {
        get { return output.Split("> look\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray(); }
    }

    public string Screen
    {
        get { return Looks.Last(); }
    }
}
