/*
 * Holds the plugin's persisted settings: chat and announcement options, playback mode and delay,
 * theme, gallery layout, recipes, categories, tags and serving counters. Initialize stores the
 * plugin interface, seeds the four built-in recipes when none exist, cleans the lists and saves.
 * Save reruns the category and tag cleanup before every write, so what is stored always has
 * trimmed, case-insensitively unique entries. Recipe steps are produced by handing macro text to
 * MacroParser.ParseMacroText.
 */
using System;
using System.Collections.Generic;
using Dalamud.Configuration;
using Dalamud.Plugin;
using BartenderHelper.Models;

namespace BartenderHelper.Services;

public class Configuration : IPluginConfiguration
{
    public int Version { get; set; } = 1;

    public string DefaultChatChannel { get; set; } = "/em";
    
    public bool EnableAnnouncements { get; set; } = true;
    public string AnnouncementTitle { get; set; } = "Lounge Bar Specials";
    public string AnnouncementMessage { get; set; } = "Welcome to the Lounge! Check out our seasonal Rolanberry Fizz and craft cocktails.";
    public string AnnouncementChannel { get; set; } = "/say";
    public int AnnouncementTimerMinutes { get; set; } = 15;
    /// <summary>
    /// Defaults to DateTime.MinValue, the earliest value DateTime can hold.
    /// </summary>
    public DateTime LastBroadcastTime { get; set; } = DateTime.MinValue;

    public bool IsAutomaticMode { get; set; } = true;
    /// <summary>
    /// The viewer window uses this value instead of a step's own delay when the step is chained or
    /// flagged UseSettingsDelay.
    /// </summary>
    public float ChainedStepDelaySeconds { get; set; } = 0.3f; // Configurable temporary wait time between chained steps
    public string SelectedTheme { get; set; } = "Mahogany Lounge";

    public float GalleryCardWidth { get; set; } = 230f;
    public List<Recipe> Recipes { get; set; } = new();
    public List<string> Categories { get; set; } = new() { "Cocktail", "Mocktail", "Wine", "Beer", "Hot Drink", "Specialty" };
    /// <summary>
    /// EnsureCleanTags re-adds any of these ten names that go missing, so removing one from this
    /// list does not last past the next save.
    /// </summary>
    public List<string> CustomTags { get; set; } = new() { "Virgin", "Cocktail", "Sweet", "Fruity", "Cold", "Hot", "Spirits", "Wine", "Strong", "Specialty" };

    public int SessionDrinksServed { get; set; } = 0;
    public long SessionGilEarned { get; set; } = 0L;
    public int TotalDrinksServed { get; set; } = 0;
    public long TotalGilEarned { get; set; } = 0L;

    /// <summary>
    /// Not part of the stored settings; it is set only by Initialize, and until then Save cleans
    /// the lists but writes nothing.
    /// </summary>
    [NonSerialized]
    private IDalamudPluginInterface? pluginInterface;

    public void Initialize(IDalamudPluginInterface pluginInterface)
    {
        this.pluginInterface = pluginInterface;
        
        // Seeding happens only when the loaded list is null or empty, so recipes the user has kept
        // are never overwritten here.
        if (Recipes == null || Recipes.Count == 0)
        {
            LoadDefaultRecipes();
        }

        EnsureCleanCategories();
        EnsureCleanTags();
        // Save runs both cleanups a second time; because the lists are already trimmed and unique,
        // that pass changes nothing.
        Save();
    }

    public void EnsureCleanCategories()
    {
        // A null or empty list is replaced by the six defaults and returned at once, without the
        // cleaning pass.
        if (Categories == null || Categories.Count == 0)
        {
            Categories = new List<string> { "Cocktail", "Mocktail", "Wine", "Beer", "Hot Drink", "Specialty" };
            return;
        }

        var cleaned = new List<string>();
        // Matching ignores case and the first spelling wins, so ["Wine", " wine ", ""] becomes
        // ["Wine"].
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var cat in Categories)
        {
            if (string.IsNullOrWhiteSpace(cat)) continue;
            var trimmedCat = cat.Trim();
            if (seen.Add(trimmedCat))
            {
                cleaned.Add(trimmedCat);
            }
        }

        Categories = cleaned;
    }

    public void EnsureCleanTags()
    {
        // One set is shared by custom tags, recipe tags and defaults, so CustomTags ends up as
        // their case-insensitive union.
        var allDistinctTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var cleanedCustomTags = new List<string>();

        if (CustomTags != null)
        {
            foreach (var t in CustomTags)
            {
                if (string.IsNullOrWhiteSpace(t)) continue;
                var trimmed = t.Trim();
                if (allDistinctTags.Add(trimmed))
                {
                    cleanedCustomTags.Add(trimmed);
                }
            }
        }

        // Each recipe's tags are trimmed and de-duplicated on their own, and any tag not yet in
        // the union is appended to CustomTags, so every tag a recipe uses shows up in the tag
        // list.
        if (Recipes != null)
        {
            foreach (var recipe in Recipes)
            {
                // A recipe with null Tags is left null rather than given an empty list.
                if (recipe.Tags == null) continue;

                var recipeCleanedTags = new List<string>();
                var recipeSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var tag in recipe.Tags)
                {
                    if (string.IsNullOrWhiteSpace(tag)) continue;
                    var trimmedTag = tag.Trim();
                    
                    if (recipeSeen.Add(trimmedTag))
                    {
                        recipeCleanedTags.Add(trimmedTag);
                        if (allDistinctTags.Add(trimmedTag))
                        {
                            cleanedCustomTags.Add(trimmedTag);
                        }
                    }
                }

                recipe.Tags = recipeCleanedTags;
            }
        }

        // Defaults go last, so the final order is the user's custom tags, then tags found only on
        // recipes, then any missing defaults.
        var defaultBarTags = new[] { "Virgin", "Cocktail", "Sweet", "Fruity", "Cold", "Hot", "Spirits", "Wine", "Strong", "Specialty" };
        foreach (var dt in defaultBarTags)
        {
            if (allDistinctTags.Add(dt))
            {
                cleanedCustomTags.Add(dt);
            }
        }

        CustomTags = cleanedCustomTags;
    }

    public void Save()
    {
        EnsureCleanCategories();
        EnsureCleanTags();
        // With no plugin interface, nothing is written.
        pluginInterface?.SavePluginConfig(this);
    }

    /// <summary>
    /// Replaces the whole Recipes list, dropping whatever it held before.
    /// </summary>
    public void LoadDefaultRecipes()
    {
        var rolanberryFizzMacro = 
"""
/em grins.
/yes motion <wait.3>
/em reaches for a shaker with a playful flick of her wrist, filling it with crushed ice and fresh rolanberries. <wait.7>
/em muddles them gently inside the shaker, coaxing out their rosy juice as a sweet perfume drifts through the air. <wait.7>
/em splashes in strawberry-infused gin, sugar syrup, and a dash of lemon before snapping the shaker shut. <wait.6>
/shakedrink motion <wait.7>
/em strains the blushing mixture into a tall glass and tops it with a lively cascade of tonic water. <wait.2>
/wow motion <wait.2>
/em finishes with a sprig of fresh mint, sliding the glass forward with a smile. <wait.3>
/trade <t>
""";

        var iceberryPunchMacro = 
"""
/em prepares a heavy crystal goblet packed with crushed Coerthas ice. <wait.4>
/em pours a generous shot of barrel-aged Ishgardian brandy over the glistening ice. <wait.5>
/em stirs in sweet blueberry reduction, letting the deep indigo color swirl beautifully. <wait.5>
/em garnished with frosted mint leaves, sliding the chilled goblet across the bar. <wait.3>
/trade <t>
""";

        var herbalTeaMacro = 
"""
/em steeps dried chamomile blossoms in steaming hot spring water. <wait.5>
/em stirs in a golden spoonful of wild lavender honey until dissolved. <wait.4>
/em serves the aromatic tea in a painted ceramic mug, radiating warmth. <wait.3>
/trade <t>
""";

        var sunriseMacro = 
"""
/em fills a highball glass with clear ice cubes. <wait.3>
/em pours freshly squeezed sun-orange juice and smooth silver tequila. <wait.5>
/em carefully drizzles grenadine down the side, creating a glowing red-to-gold gradient. <wait.5>
/em tops with an orange wheel and places the vibrant drink on a napkin. <wait.3>
/trade <t>
""";

        // The first three recipes use IconMode 0 with a GameIconId, while Thanalan Sunrise uses
        // IconMode 1 with glass shape, liquid colour and garnish fields and no GameIconId.
        Recipes = new List<Recipe>
        {
            new Recipe
            {
                Name = "Rolanberry Fizz",
                Description = "A playful, effervescent cocktail made with crushed Far Eastern rolanberries and strawberry gin.",
                PriceGil = 5000,
                Category = "Cocktail",
                IconMode = 0,
                GameIconId = 24405,
                Tags = new List<string> { "Cocktail", "Sweet", "Fruity", "Cold" },
                Steps = MacroParser.ParseMacroText(rolanberryFizzMacro, 3.0f)
            },
            new Recipe
            {
                Name = "Coerthas Iceberry Punch",
                Description = "Crisp, icy punch with frozen blueberries, Ishgardian brandy, and a touch of mint syrup.",
                PriceGil = 6000,
                Category = "Cocktail",
                IconMode = 0,
                GameIconId = 24409,
                Tags = new List<string> { "Cocktail", "Cold", "Strong" },
                Steps = MacroParser.ParseMacroText(iceberryPunchMacro, 3.0f)
            },
            new Recipe
            {
                Name = "Gridanian Herbal Tea",
                Description = "A relaxing, fragrant herbal tea brewed with wild chamomile and honey.",
                PriceGil = 3500,
                Category = "Mocktail",
                IconMode = 0,
                GameIconId = 24406,
                Tags = new List<string> { "Virgin", "Hot", "Sweet" },
                Steps = MacroParser.ParseMacroText(herbalTeaMacro, 3.0f)
            },
            new Recipe
            {
                Name = "Thanalan Sunrise",
                Description = "Layered tropical orange juice, grenadine, and silver tequila reminiscent of the Ul'dahn horizon.",
                PriceGil = 5500,
                Category = "Cocktail",
                IconMode = 1,
                GlassShape = "Hurricane",
                LiquidColorRgba = 0xF4A261FF, // Glowing orange sunset
                GarnishIconId = 25312,
                Tags = new List<string> { "Cocktail", "Fruity", "Cold" },
                Steps = MacroParser.ParseMacroText(sunriseMacro, 3.0f)
            }
        };
    }
}
