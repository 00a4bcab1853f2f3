/*
 * Runs the plugin from typed lines and prints what it draws. The constructor clears the static
 * ImGui state and hooks chat output. It then fills every static [PluginService] property of Plugin
 * with a matching service object, and only after that constructs Plugin. Execute turns one line
 * into an ImGuiHost input, a UiBuilder event or a slash command, draws one or more frames and
 * prints the resulting screen. Input is matched against the previous screen's widgets and acts
 * only in the frames drawn afterwards. Dispose disposes the plugin and unhooks chat.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalamud.Bindings.ImGui;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using FFXIVClientStructs.FFXIV.Client.UI;

namespace BartenderHelper.Example;

/// <summary>
/// Does the plugin host's part: loads the plugin on the stand-in services, runs a user's typed
/// lines as input, and draws a frame after each one as a text screen.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Simulated time per frame for "wait"; every other verb draws its frames with zero elapsed
    /// time.
    /// </summary>
    private const double FrameSeconds = 0.1;

    private readonly TextWriter output;

    public Host(string configDirectory, TextWriter output)
    {
        this.output = output;
        // ImGui state is static and survives between frames, so without this reset, windows,
        // popups and pending input from an earlier host would leak into this one.
        ImGuiHost.Reset();
        // ChatLineSent is a static event; Dispose must unsubscribe, or the handler keeps this host
        // reachable and printing to its writer.
        UIModule.ChatLineSent += PrintChat;

        PluginInterface = new DalamudPluginInterface(configDirectory, "BartenderHelper");
        object[] services = { PluginInterface, Commands, Framework, new PluginLog(), new TextureProvider() };
        foreach (var property in typeof(Plugin).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.GetCustomAttribute<PluginServiceAttribute>() == null) continue;
            // The first service assignable to the property's type wins; if none matches, First
            // throws InvalidOperationException and the host is never built.
            property.SetValue(null, services.First(property.PropertyType.IsInstanceOfType));
        }

        // Constructed only after injection, so the plugin's constructor already sees every service
        // set.
        Plugin = new Plugin();
    }

    public DalamudPluginInterface PluginInterface { get; }

    public CommandManager Commands { get; } = new();

    public Framework Framework { get; } = new();

    public Plugin Plugin { get; }

    /// <summary>The text screen of the last frame drawn.</summary>
    public string Screen { get; private set; } = string.Empty;

    /// <summary>Runs one typed line, draws and prints the frame after it; false once the user quits.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        var (verb, rest) = Split(line);
        // quit returns before any frame is drawn, so nothing more is printed.
        if (verb == "quit") return false;

        int frames = 1;
        double frameSeconds = 0;
        string? problem = null;
        switch (verb)
        {
            case "":
                break;
            case "main":
                PluginInterface.UiBuilder.RaiseOpenMainUi();
                break;
            case "settings":
                PluginInterface.UiBuilder.RaiseOpenConfigUi();
                break;
            case "click":
                problem = ImGuiHost.Click(Unquote(rest));
                break;
            case "rclick":
                problem = ImGuiHost.RightClick(Unquote(rest));
                break;
            case "type":
                var (field, text) = SplitTarget(rest);
                problem = ImGuiHost.Type(field, text.Replace("\\n", "\n"));
                break;
            case "drag":
                var (source, target) = SplitTarget(rest);
                problem = ImGuiHost.Drag(source, Unquote(target));
                // Two frames: in the first the source item sets the payload, and in the next one
                // the target accepts it.
                frames = 2;
                break;
            case "mouse":
                var point = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (point.Length == 2 && float.TryParse(point[0], CultureInfo.InvariantCulture, out var x) && float.TryParse(point[1], CultureInfo.InvariantCulture, out var y))
                {
                    ImGuiHost.MouseClick(x, y);
                }
                else
                {
                    problem = "mouse takes X Y";
                }

                break;
            case "wait":
                if (double.TryParse(rest, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0)
                {
                    // For example, "wait 1" gives 1 / 0.1 = 10 frames of 0.1 s; "wait 0.02" rounds
                    // to 0 and is raised to 1 frame, which still advances 0.1 s.
                    frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
                    frameSeconds = FrameSeconds;
                }
                else
                {
                    problem = "wait takes SECONDS";
                }

                break;
            case "clipboard":
                if (rest.Length == 0) output.WriteLine($"[clipboard] {ImGuiHost.Clipboard}");
                else ImGuiHost.Clipboard = rest.Replace("\\n", "\n");
                break;
            default:
                if (line.StartsWith('/'))
                {
                    // The whole line, slash included, goes to the command manager; a false result
                    // is reported with the verb, e.g. "unknown command: /foo".
                    if (!Commands.ProcessCommand(line)) problem = $"unknown command: {verb}";
                }
                else
                {
                    problem = $"unknown input: {line} (try /bartender, main, settings, click T, rclick T, type T TEXT, drag T1 T2, mouse X Y, wait SECONDS, clipboard [TEXT], quit)";
                }

                break;
        }

        // Even after a problem, frames are still drawn and the screen is printed.
        if (problem != null) output.WriteLine(problem);
        for (int i = 0; i < frames; i++) DrawFrame(TimeSpan.FromSeconds(frameSeconds));
        // ImGui shows what an input changed one frame later, so one more frame settles the screen.
        DrawFrame(TimeSpan.Zero);
        output.WriteLine(Screen);
        return true;
    }

    public void Dispose()
    {
        Plugin.Dispose();
        UIModule.ChatLineSent -= PrintChat;
    }

    /// <summary>
    /// A plugin exception is caught and printed so the session goes on, and EndFrame still runs,
    /// which keeps the screen and the stack-balance errors up to date.
    /// </summary>
    private void DrawFrame(TimeSpan delta)
    {
        try
        {
            Framework.Tick(delta);
            ImGuiHost.NewFrame();
            PluginInterface.UiBuilder.RaiseDraw();
        }
        catch (Exception ex)
        {
            output.WriteLine($"error: the plugin threw {ex.GetType().Name}: {ex.Message}");
        }

        Screen = ImGuiHost.EndFrame();
    }

    private void PrintChat(string line) => output.WriteLine($"[chat] {line}");

    private static (string First, string Remainder) Split(string text)
    {
        int space = text.IndexOf(' ');
        // Splits at the first space and trims the remainder, e.g. "type name Bob" gives ("type",
        // "name Bob"); with no space, the remainder is empty.
        return space < 0 ? (text, string.Empty) : (text[..space], text[(space + 1)..].Trim());
    }

    /// <summary>A target is one word, or several in double quotes; the rest of the line follows it.</summary>
    private static (string Target, string Remainder) SplitTarget(string text)
    {
        // For example, "\"Drink name\" Mojito" gives ("Drink name", "Mojito"); without a closing
        // quote, everything after the opening quote becomes the target.
        if (!text.StartsWith('"')) return Split(text);
        int close = text.IndexOf('"', 1);
        return close < 0 ? (text[1..], string.Empty) : (text[1..close], text[(close + 1)..].Trim());
    }

    /// <summary>
    /// Strips quotes only when both ends have one and the text is longer than one character, so a
    /// lone quote stays as it is.
    /// </summary>
    private static string Unquote(string text) => text.Length > 1 && text[0] == '"' && text[^1] == '"' ? text[1..^1] : text;
}
