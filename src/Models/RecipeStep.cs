/*
 * One command in a recipe's emote sequence, with its delay, emote name and flags for chaining and
 * for using a settings delay. Clone copies every field except Id, which is regenerated.
 */
using System;

namespace BartenderHelper.Models;

public class RecipeStep
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Command { get; set; } = string.Empty; // e.g. /e cheer
    /// <summary>
    /// Three seconds, the same value MacroParser uses as its default delay.
    /// </summary>
    public float DelaySeconds { get; set; } = 3.0f;
    public string EmoteName { get; set; } = string.Empty; // e.g. cheer
    public bool IsChained { get; set; } = false; // Whether this step is linked with the next step
    public bool UseSettingsDelay { get; set; } = false;

    public RecipeStep Clone()
    {
        return new RecipeStep
        {
            Id = Guid.NewGuid(),
            Command = this.Command,
            DelaySeconds = this.DelaySeconds,
            EmoteName = this.EmoteName,
            IsChained = this.IsChained,
            UseSettingsDelay = this.UseSettingsDelay
        };
    }
}
