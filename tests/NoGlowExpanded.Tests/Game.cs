using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace NoGlowExpanded.Tests;

/// <summary>Runs the example on a game folder of its own, as a player would, and splits what it prints by action.</summary>
public sealed class Game : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("noglow").FullName;

    public string Config(string guid) => Path.Combine(Folder, "BepInEx", "config", guid + ".cfg");

    public void WriteConfig(string guid, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Config(guid))!);
        File.WriteAllText(Config(guid), text);
    }

    /// <summary>The value saved in a .cfg file for a section and key, or null.</summary>
    public string? Saved(string guid, string section, string key)
    {
        string current = "";
        foreach (string line in File.ReadAllLines(Config(guid)))
        {
            if (line.StartsWith('[')) current = line[1..^1];
            else if (current == section && line.StartsWith(key + " = ")) return line[(key.Length + 3)..];
        }
        return null;
    }

    /// <summary>What each action printed, in order.</summary>
    public string[] Run(params string[] actions) => Run(false, actions);

    public string[] Run(bool noGraphics, params string[] actions)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), Folder }.Concat(noGraphics ? ["-nographics"] : []))
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        process.StandardInput.Write(string.Join("\n", actions) + "\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return Regex.Split(output, @"^> .*\n", RegexOptions.Multiline).Skip(1).ToArray();
    }

    public void Dispose() => Directory.Delete(Folder, true);
}
