/*
 * Describes one drink: its text, price, category and tags, how its icon and background are drawn,
 * an ordered list of emote steps, and two serve counters. Clone builds an independent duplicate
 * that shares no lists with its source, gets new ids, and starts with zeroed counters.
 */
using System;
using System.Collections.Generic;

namespace BartenderHelper.Models;

public class Recipe
{
    /// <summary>
    /// Generated per instance, so a new or cloned recipe never reuses its source's Id.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int PriceGil { get; set; }
    public string Category { get; set; } = "Cocktail";
    public List<string> Tags { get; set; } = new();

    // Icon Settings
    public string CustomIconPath { get; set; } = string.Empty;
    public int IconMode { get; set; } = 0;
    public int GameIconId { get; set; } = 24405;
    public string GlassShape { get; set; } = "Highball";
    public uint LiquidColorRgba { get; set; } = 0xE63946FF;

    // Bonus Icon (Garnish)
    public int GarnishIconId { get; set; } = 0;

    // Visual Customization
    public uint BgColorRgba { get; set; } = 0xFFFFFFFF;
    public uint BgBorderColorRgba { get; set; } = 0xB3B3C0FF;

    // Emote Steps
    public List<RecipeStep> Steps { get; set; } = new();

    // Sales Tracking
    public int TimesServed { get; set; } = 0;
    public int LifetimeTimesServed { get; set; } = 0;

    /// <summary>
    /// Each step is cloned and the tag list is copied, so edits to the copy never reach the
    /// original. The copy gets a fresh Id, " (Copy)" appended to its name and both serve counters
    /// reset, e.g. "Martini" served 12 times yields "Martini (Copy)" served 0 times.
    /// </summary>
    public Recipe Clone()
    {
        var clonedSteps = new List<RecipeStep>();
        foreach (var step in this.Steps)
        {
            clonedSteps.Add(step.Clone());
        }

        return new Recipe
        {
            Id = Guid.NewGuid(),
            Name = this.Name + " (Copy)",
            Description = this.Description,
            PriceGil = this.PriceGil,
            Category = this.Category,
            Tags = new List<string>(this.Tags),
            CustomIconPath = this.CustomIconPath,
            IconMode = this.IconMode,
            GameIconId = this.GameIconId,
            GlassShape = this.GlassShape,
            LiquidColorRgba = this.LiquidColorRgba,
            GarnishIconId = this.GarnishIconId,
            BgColorRgba = this.BgColorRgba,
            BgBorderColorRgba = this.BgBorderColorRgba,
            Steps = clonedSteps,
            TimesServed = 0,
            LifetimeTimesServed = 0
        };
    }
}
