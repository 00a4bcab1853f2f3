/*
 * Draws the settings window as five tabs. Each tab reads a value from the shared Configuration,
 * lets the user change it, and calls Save as soon as a control reports a change. All tabs are
 * drawn inside a theme scope pushed from the currently selected theme. Category removal,
 * session-stat resets and the default-recipe reset change the configuration in place. Opening the
 * package manager is delegated to an optional callback supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Colors;
using Dalamud.Interface.Windowing;
using BartenderHelper.Models;
using BartenderHelper.Services;

namespace BartenderHelper.Windows;

public class ConfigWindow : Window, IDisposable
{
    private readonly Configuration configuration;
    private readonly Action? openPackageSharingCallback;
    /// <summary>
    /// Holds the text typed for a new category across frames. It is cleared only after a successful
    /// add.
    /// </summary>
    private string newCategoryInput = string.Empty;


    /// <summary>
    /// The text after "###" is the ImGui window ID, so the visible title can change without ImGui
    /// treating it as a different window.
    /// </summary>
    public ConfigWindow(Configuration configuration, Action? openPackageSharingCallback = null)
        : base("BartenderHelper Settings###BartenderHelperConfigWindow")
    {
        this.configuration = configuration;
        this.openPackageSharingCallback = openPackageSharingCallback;

        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(520, 440),
            MaximumSize = new Vector2(900, 800),
        };

        Size = new Vector2(620, 520);
        // FirstUseEver applies this size only when ImGui has no stored size for the window, so a
        // size the user resized to is kept.
        SizeCondition = ImGuiCond.FirstUseEver;
    }

    public void Dispose() { }

    public override void Draw()
    {
        // The theme scope is disposed when Draw returns, which pops everything pushed here. The
        // theme chosen in the maintenance tab therefore takes effect from the next frame.
        using var theme = ThemeApplier.PushTheme(configuration.SelectedTheme);

        ImGui.TextColored(ImGuiColors.DalamudOrange, "BartenderHelper General Configuration");
        ImGui.Separator();


        if (ImGui.BeginTabBar("ConfigTabs"))
        {
            if (ImGui.BeginTabItem("Chat & Defaults"))
            {
                DrawChatDefaultsTab();
                ImGui.EndTabItem();
            }
            if (ImGui.BeginTabItem("Announcements"))
            {
                DrawAnnouncementsTab();
                ImGui.EndTabItem();
            }
            if (ImGui.BeginTabItem("Categories"))
            {
                DrawCategoriesTab();
                ImGui.EndTabItem();
            }
            if (ImGui.BeginTabItem("Lifetime Stats"))
            {
                DrawLifetimeStatsTab();
                ImGui.EndTabItem();
            }
            if (ImGui.BeginTabItem("Theme & Maintenance"))
            {
                DrawMaintenanceTab();
                ImGui.EndTabItem();
            }

            ImGui.EndTabBar();
        }
    }

    private void DrawChatDefaultsTab()
    {
        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Chat Channel Settings");
        ImGui.Spacing();

        var currentChannel = configuration.DefaultChatChannel;

        // The combo preview shows the stored value even if it is not among the listed choices.
        if (ImGui.BeginCombo("Default Chat Channel", currentChannel))
        {
            string[] choices = new[] { "/em", "/say", "/yell", "/shout", "/party" };
            foreach (var choice in choices)
            {
                if (ImGui.Selectable(choice, currentChannel == choice))
                {
                    configuration.DefaultChatChannel = choice;
                    configuration.Save();
                }
            }
            ImGui.EndCombo();
        }

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "Macro Execution & Fast Chaining");
        ImGui.Spacing();

        // The setting is stored in seconds but edited in milliseconds. InputInt steps by 50 and
        // steps by 100 on a fast step.
        int delayMs = (int)Math.Round(configuration.ChainedStepDelaySeconds * 1000);
        ImGui.SetNextItemWidth(160);
        if (ImGui.InputInt("Chained Step Delay (ms)", ref delayMs, 50, 100))
        {
            // The value is clamped to 0.05–2.0 seconds. Typing 10 gives 0.01, which becomes 0.05
            // and redisplays as 50. Typing 2500 becomes 2.0, which redisplays as 2000.
            configuration.ChainedStepDelaySeconds = Math.Clamp(delayMs / 1000f, 0.05f, 2.0f);
            configuration.Save();
        }
        if (ImGui.IsItemHovered())
        {
            ImGui.SetTooltip("Delay in milliseconds between steps marked as 'Chained' (default 300ms)");
        }
    }

    private void DrawAnnouncementsTab()
    {
        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Venue Announcement & Advert Reminders");
        ImGui.Spacing();

        bool enable = configuration.EnableAnnouncements;
        if (ImGui.Checkbox("Enable Venue Announcement Bar", ref enable))
        {
            configuration.EnableAnnouncements = enable;
            configuration.Save();
        }

        string title = configuration.AnnouncementTitle;
        // The last argument caps the buffer size. Longer titles are cut by ImGui's input limit.
        if (ImGui.InputText("Ad Title", ref title, 100))
        {
            configuration.AnnouncementTitle = title;
            configuration.Save();
        }

        string msg = configuration.AnnouncementMessage;
        if (ImGui.InputTextMultiline("Ad Broadcast Text", ref msg, 400, new Vector2(0, 60)))
        {
            configuration.AnnouncementMessage = msg;
            configuration.Save();
        }

        var currentCh = configuration.AnnouncementChannel;
        if (ImGui.BeginCombo("Announcement Channel", currentCh))
        {
            string[] choices = new[] { "/say", "/yell", "/shout", "/party" };
            foreach (var choice in choices)
            {
                if (ImGui.Selectable(choice, currentCh == choice))
                {
                    configuration.AnnouncementChannel = choice;
                    configuration.Save();
                }
            }
            ImGui.EndCombo();
        }

        int timer = configuration.AnnouncementTimerMinutes;
        if (ImGui.InputInt("Broadcast Reminder Interval (Minutes)", ref timer, 1, 5))
        {
            // Zero or negative input is raised to 1, so the interval is always at least one
            // minute.
            configuration.AnnouncementTimerMinutes = Math.Max(1, timer);
            configuration.Save();
        }
    }

    private void DrawCategoriesTab()
    {
        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Drink Categories Management");
        ImGui.TextDisabled("Manage the categories available for grouping and filtering your drink recipes.");
        ImGui.Spacing();

        // A null list is refilled with the built-in categories. This change is saved only when
        // another category edit calls Save.
        if (configuration.Categories == null)
        {
            configuration.Categories = new List<string> { "Cocktail", "Mocktail", "Wine", "Beer", "Hot Drink", "Specialty" };
        }

        ImGui.SetNextItemWidth(250);
        ImGui.InputTextWithHint("##NewCategory", "New category name...", ref newCategoryInput, 50);
        ImGui.SameLine();
        // The button is always drawn, and whitespace-only input is ignored after the click.
        if (ImGui.Button("+ Add Category") && !string.IsNullOrWhiteSpace(newCategoryInput))
        {
            var trimmed = newCategoryInput.Trim();
            // Input is trimmed and checked against existing names ignoring case. Adding "cocktail"
            // when "Cocktail" exists does nothing, and the typed text stays in the box.
            if (!configuration.Categories.Exists(c => c.Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
            {
                configuration.Categories.Add(trimmed);
                configuration.Save();
                newCategoryInput = string.Empty;
            }
        }

        ImGui.Separator();

        string? categoryToRemove = null;
        for (int i = 0; i < configuration.Categories.Count; i++)
        {
            var cat = configuration.Categories[i];
            // The per-index ID keeps every "Remove" button distinct, since they all share one
            // label.
            ImGui.PushID($"Cat_{i}");
            
            ImGui.TextColored(ImGuiColors.DalamudWhite, $"• {cat}");
            ImGui.SameLine(300);
            if (ImGui.SmallButton("Remove"))
            {
                categoryToRemove = cat;
            }

            ImGui.PopID();
        }

        // Removal is deferred until after the loop so the list is not changed while it is being
        // iterated. At most one category is removed per frame.
        if (categoryToRemove != null)
        {
            configuration.Categories.Remove(categoryToRemove);
            configuration.Save();
        }
    }

    private void DrawLifetimeStatsTab()
    {
        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Lounge Bar Analytics & Lifetime Stats");
        ImGui.Spacing();

        // Session Block
        if (ImGui.BeginChild("SessionStatsBox", new Vector2(0, 145), true))
        {
            ImGui.TextColored(ImGuiColors.ParsedGold, "Current Shift / Session Stats");
            ImGui.Separator();
            ImGui.Text($"Drinks Served This Session: {configuration.SessionDrinksServed}");
            ImGui.Text($"Session Revenue: {configuration.SessionGilEarned:N0} Gil");
            ImGui.Spacing();

            // Only session counters and each recipe's TimesServed are zeroed. The lifetime totals
            // and LifetimeTimesServed are left as they are.
            if (DrawPaddedButton("Reset Session Stats"))
            {
                configuration.SessionDrinksServed = 0;
                configuration.SessionGilEarned = 0;
                foreach (var r in configuration.Recipes)
                {
                    r.TimesServed = 0;
                }
                configuration.Save();
            }
        }
        // EndChild is called whether or not BeginChild returned true, as ImGui requires for child
        // regions.
        ImGui.EndChild();

        ImGui.Spacing();

        // Lifetime Block
        if (ImGui.BeginChild("LifetimeStatsBox", new Vector2(0, 180), true))
        {
            ImGui.TextColored(ImGuiColors.DalamudOrange, "All-Time / Lifetime Bar Stats");
            ImGui.Separator();
            ImGui.Text($"Total Lifetime Drinks Served: {configuration.TotalDrinksServed}");
            ImGui.Text($"Total Lifetime Revenue: {configuration.TotalGilEarned:N0} Gil");
            ImGui.Spacing();

            ImGui.TextColored(ImGuiColors.DalamudYellow, "Top Served Drinks (All-Time):");
            // Sorting a copy keeps configuration.Recipes in its stored order. The comparison is
            // reversed, so the most-served recipes come first. List.Sort is unstable, so recipes
            // with equal counts may change order between frames.
            var sorted = new List<Recipe>(configuration.Recipes);
            sorted.Sort((a, b) => b.LifetimeTimesServed.CompareTo(a.LifetimeTimesServed));

            int shown = 0;
            // Only the top four are considered, and those with zero serves are skipped. If every
            // one of them is zero, the placeholder line is shown instead.
            for (int i = 0; i < Math.Min(4, sorted.Count); i++)
            {
                var r = sorted[i];
                if (r.LifetimeTimesServed > 0)
                {
                    // Revenue here uses the recipe's current price. 12 serves at 150 Gil shows
                    // "1,800 Gil", even if the price was different when those drinks were served.
                    ImGui.TextDisabled($"   • {r.Name}: {r.LifetimeTimesServed}x served ({r.LifetimeTimesServed * r.PriceGil:N0} Gil)");
                    shown++;
                }
            }
            if (shown == 0)
            {
                ImGui.TextDisabled("   (No drinks served yet)");
            }
        }
        ImGui.EndChild();
    }

    private void DrawMaintenanceTab()
    {
        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Aesthetics & Maintenance");
        ImGui.Spacing();

        var currentTheme = configuration.SelectedTheme;
        if (ImGui.BeginCombo("Visual Theme", currentTheme))
        {
            string[] choices = new[] { "Mahogany Lounge", "Amber Dark", "Modern Glass", "Ember Noir" };
            foreach (var choice in choices)
            {
                if (ImGui.Selectable(choice, currentTheme == choice))
                {
                    configuration.SelectedTheme = choice;
                    configuration.Save();
                }
            }
            ImGui.EndCombo();
        }

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "Drink Packages & Sharing");
        ImGui.TextDisabled("Export your drink collections to JSON or import packages shared by other players.");
        ImGui.Spacing();

        // Without a callback the package manager button is not drawn at all.
        if (openPackageSharingCallback != null)
        {
            if (DrawPaddedButton("📦 Open Drink Package Manager (Import / Export)", 36, 28))
            {
                openPackageSharingCallback();
            }
            ImGui.Spacing();
        }

        ImGui.Separator();
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "Factory Reset");
        ImGui.TextDisabled("Reset the recipe list back to the default shipped drinks (Rolanberry Fizz, Coerthas Iceberry Punch, etc.).");
        ImGui.Spacing();

        // LoadDefaultRecipes rebuilds the recipe list, and Save persists it immediately with no
        // confirmation step.
        if (DrawPaddedButton("Reset Default Recipes"))
        {
            configuration.LoadDefaultRecipes();
            configuration.Save();
        }
    }

    /// <summary>
    /// The width is the label's text width plus padding, so long labels never clip. A 120 px label
    /// with the default padding gives a 156 × 28 button.
    /// </summary>
    private bool DrawPaddedButton(string label, float extraPaddingX = 36f, float height = 28f)
    {
        var textSize = ImGui.CalcTextSize(label);
        float w = textSize.X + extraPaddingX;
        return ImGui.Button(label, new Vector2(w, height));
    }
}
