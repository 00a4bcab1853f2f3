using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BartenderHelper.Example;
using BartenderHelper.Services;
using FFXIVClientStructs.FFXIV.Client.UI;
using Xunit;

// The plugin's services and the host's stand-ins are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BartenderHelper.Tests;

/// <summary>The plugin started by the example host on a fresh config folder, driven by typed lines.</summary>
public sealed class BarSession : IDisposable
{
    private readonly bool ownsFolder;

    public BarSession(string? folder = null)
    {
        ownsFolder = folder == null;
        Folder = folder ?? Directory.CreateTempSubdirectory("bartender").FullName;
        UIModule.ChatLog.Clear();
        Host = new Host(Folder, TextWriter.Null);
    }

    public string Folder { get; }

    public Host Host { get; }

    public Configuration Config => Host.Plugin.Configuration;

    public string Screen => Host.Screen;

    public static System.Collections.Generic.List<string> Chat => UIModule.ChatLog;

    /// <summary>Runs each line as the user would type it and returns the last screen.</summary>
    public string Do(params string[] lines)
    {
        foreach (var line in lines) Host.Execute(line);
        return Screen;
    }

    /// <summary>The number of the first widget shown as [N label...] after the anchor text on the screen.</summary>
    public string Number(string label, string anchor = "")
    {
        int from = Screen.IndexOf(anchor, StringComparison.Ordinal);
        Assert.True(from >= 0, $"'{anchor}' is not on the screen:\n{Screen}");
        var match = Regex.Match(Screen[from..], @"\[(\d+)\]? ?" + Regex.Escape(label));
        Assert.True(match.Success, $"'{label}' after '{anchor}' is not on the screen:\n{Screen}");
        return match.Groups[1].Value;
    }

    /// <summary>The numbers of every widget shown as [N label].</summary>
    public string[] All(string label)
    {
        return Regex.Matches(Screen, @"\[(\d+) " + Regex.Escape(label) + @"\]").Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>Clicks the middle of the draw-list text shown as text "LABEL" (X,Y), the n-th one.</summary>
    public string ClickDrawnText(string label, int index = 0)
    {
        var match = Regex.Matches(Screen, $"text \"{label}\" \\((-?\\d+),(-?\\d+)\\)")[index];
        return Do($"mouse {int.Parse(match.Groups[1].Value) + 3} {int.Parse(match.Groups[2].Value) + 3}");
    }

    public void Dispose()
    {
        Host.Dispose();
        if (ownsFolder) Directory.Delete(Folder, true);
    }
}
