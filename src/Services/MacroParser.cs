/*
 * Turns multi-line macro text into recipe steps, one per line that holds a command. An optional
 * <wait.N> token on a line becomes that step's delay and is stripped from the command text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using BartenderHelper.Models;

namespace BartenderHelper.Services;

public static class MacroParser
{
    // Matches <wait.X> where X is a float like 2.9
    private static readonly Regex WaitRegex = new(@"<wait\.(\d+(?:\.\d+)?)>", RegexOptions.IgnoreCase);

    public static List<RecipeStep> ParseMacroText(string macroText, float defaultDelay = 3.0f)
    {
        var steps = new List<RecipeStep>();
        if (string.IsNullOrWhiteSpace(macroText)) return steps;

        // Splitting on CRLF, CR or LF accepts any line-ending style; RemoveEmptyEntries and the
        // trim check drop blank lines, so they never become steps.
        var lines = macroText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            if (string.IsNullOrEmpty(trimmed)) continue;

            float delay = defaultDelay;

            // Check if line contains <wait.X>
            var waitMatch = WaitRegex.Match(trimmed);
            if (waitMatch.Success)
            {
                // Invariant culture parses "2.5" as 2.5 seconds under any locale. Only the first
                // token sets the delay, but Replace strips every token, so "/e cheer <wait.2>
                // <wait.5>" gives command "/e cheer" with delay 2.
                if (float.TryParse(waitMatch.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsedDelay))
                {
                    delay = parsedDelay;
                }
                // Remove the wait token from the command
                trimmed = WaitRegex.Replace(trimmed, "").Trim();
            }

            // Skip empty lines that only contained waits
            if (string.IsNullOrEmpty(trimmed)) continue;

            steps.Add(new RecipeStep
            {
                Command = trimmed,
                DelaySeconds = delay
            });
        }

        return steps;
    }
}
