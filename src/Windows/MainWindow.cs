/*
 * Draws the plugin's main lounge window each frame. It shows an optional announcement bar with a
 * reminder countdown and a broadcast button, then a toolbar with a search box, category and tag
 * filters and action buttons. Below that is a scrolling grid of recipe cards, and a footer shows
 * session totals with a confirmed reset. The search and filter strings persist between frames and
 * decide which cards are drawn. The shared configuration is changed in place and saved after each
 * change, while opening the editor, viewer, settings or package windows is handed to the callbacks
 * passed in.
 */
using System;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface;
using Dalamud.Interface.Colors;
using Dalamud.Interface.Windowing;
using BartenderHelper.Models;
using BartenderHelper.Services;

namespace BartenderHelper.Windows;

public class MainWindow : Window, IDisposable
{
    private readonly Configuration configuration;
    private readonly MacroExecutor executor;
    private readonly DrinkIconRenderer iconRenderer;
    /// <summary>
    /// These callbacks open the other windows, so this window never creates them itself; both the
    /// title bar and the toolbar call openPackageSharingCallback.
    /// </summary>
    private readonly Action<Recipe> openEditorCallback;
    private readonly Action<Recipe> openViewerCallback;
    private readonly Action openConfigCallback;
    private readonly Action openPackageSharingCallback;

    /// <summary>
    /// The filter state lives across frames, and the literal "All" in either filter means that
    /// filter is off.
    /// </summary>
    private string searchQuery = string.Empty;
    private string selectedCategoryFilter = "All";
    private string selectedTagFilter = "All";

    public MainWindow(Configuration configuration, MacroExecutor executor, DrinkIconRenderer iconRenderer, Action<Recipe> openEditorCallback, Action<Recipe> openViewerCallback, Action openConfigCallback, Action openPackageSharingCallback)
        : base("BartenderHelper — Lounge Menu & Recipe Gallery###BartenderHelperMainWindow", ImGuiWindowFlags.NoScrollbar, false)
    {
        this.configuration = configuration;
        this.executor = executor;
        this.iconRenderer = iconRenderer;
        this.openEditorCallback = openEditorCallback;
        this.openViewerCallback = openViewerCallback;
        this.openConfigCallback = openConfigCallback;
        this.openPackageSharingCallback = openPackageSharingCallback;

        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(600, 450),
            MaximumSize = new Vector2(1400, 1000)
        };
        Size = new Vector2(800, 600);
        // FirstUseEver applies the 800x600 size only when ImGui has no saved size for this window.
        SizeCondition = ImGuiCond.FirstUseEver;

        TitleBarButtons.Add(new TitleBarButton
        {
            Icon = FontAwesomeIcon.FileExport,
            IconOffset = new Vector2(1, 1),
            Click = _ => openPackageSharingCallback(),
            ShowTooltip = () => ImGui.SetTooltip("Drink Packages (Import / Export)")
        });

        TitleBarButtons.Add(new TitleBarButton
        {
            Icon = FontAwesomeIcon.Cog,
            IconOffset = new Vector2(1, 1),
            Click = _ => openConfigCallback(),
            ShowTooltip = () => ImGui.SetTooltip("Settings")
        });
    }

    public void Dispose() { }

    public override void Draw()
    {
        // The using scope pops the theme when Draw returns, so all four sections below are drawn
        // with the selected theme.
        using var themeScope = ThemeApplier.PushTheme(configuration.SelectedTheme);

        DrawAnnouncementBar();
        ImGui.Separator();
        DrawToolbar();
        ImGui.Separator();
        // The gallery sizes itself to the remaining height minus 36 px, which leaves room for the
        // footer drawn after it.
        DrawGalleryGrid();
        ImGui.Separator();
        DrawFooterStatus();
    }

    private void DrawAnnouncementBar()
    {
        if (!configuration.EnableAnnouncements)
        {
            return;
        }

        // This rounding is popped at the end of the method, after EndChild, whether or not the
        // child opened.
        ImGui.PushStyleVar(ImGuiStyleVar.ChildRounding, 4f);
        float availWidth = ImGui.GetContentRegionAvail().X;
        // The left column gets what the right column's 170 px leaves, with at least 200 px; 800 px
        // available gives 630, and 300 px gives 200.
        float textWidth = Math.Max(200f, availWidth - 170f);

        // Calculate wrapped message lines height
        Vector2 msgSize = ImGui.CalcTextSize(configuration.AnnouncementMessage, false, -1f);
        // This estimates wrapped lines from the unwrapped width, so it ignores word breaks: a 1500
        // px message in a 630 px column gives ceil(2.38) = 3 lines.
        float lines = Math.Max(1f, (float)Math.Ceiling(msgSize.X / Math.Max(1f, textWidth)));
        // With 3 lines and a 17 px text height, the bar is 3 * 19 + 38 = 95 px tall; one short
        // line falls back to the 75 px minimum.
        float announcementBarHeight = Math.Max(75f, lines * (msgSize.Y + 2f) + 38f);

        if (ImGui.BeginChild("AnnouncementBar", new Vector2(0, announcementBarHeight), true, ImGuiWindowFlags.NoScrollbar))
        {
            ImGui.Columns(2, "AnnounceCols", false);
            ImGui.SetColumnWidth(0, textWidth);

            ImGui.TextColored(ImGuiColors.DalamudOrange, $"📢 {configuration.AnnouncementTitle}");
            ImGui.SameLine();
            ImGui.TextDisabled($"({configuration.AnnouncementChannel})");
            // The wrap position is measured from the child's left edge, so the message wraps
            // inside the left column.
            ImGui.PushTextWrapPos(textWidth);
            ImGui.TextUnformatted(configuration.AnnouncementMessage);
            ImGui.PopTextWrapPos();

            ImGui.NextColumn();
            // Right column remains for reminder timer and broadcast button
            TimeSpan interval = TimeSpan.FromMinutes(Math.Max(1, configuration.AnnouncementTimerMinutes));
            // DateTime.MinValue marks that no ad has been broadcast yet, so no elapsed time is
            // counted.
            TimeSpan elapsed = configuration.LastBroadcastTime == DateTime.MinValue ? TimeSpan.Zero : DateTime.Now - configuration.LastBroadcastTime;
            TimeSpan remaining = interval - elapsed;

            if (configuration.LastBroadcastTime == DateTime.MinValue || remaining <= TimeSpan.Zero)
            {
                ImGui.TextColored(ImGuiColors.DalamudOrange, "⏰ Time to post ad!");
            }
            else
            {
                // Whole minutes are not capped at 59, so 75 minutes 5.7 seconds left shows
                // "75:05".
                ImGui.TextDisabled($"⏱ Next ad: {(int)remaining.TotalMinutes:D2}:{remaining.Seconds:D2}");
            }

            // The button works whether or not the countdown has run out.
            if (ImGui.Button("Broadcast Ad", new Vector2(130f, 30f)))
            {
                BroadcastAnnouncement();
            }

            if (ImGui.IsItemHovered())
            {
                ImGui.SetTooltip($"Send announcement text to {configuration.AnnouncementChannel} and reset reminder timer");
            }

            ImGui.Columns(1);
        }
        ImGui.EndChild();
        ImGui.PopStyleVar();
    }

    private void BroadcastAnnouncement()
    {
        // An empty or blank message sends nothing and leaves the reminder timer as it was.
        if (string.IsNullOrWhiteSpace(configuration.AnnouncementMessage))
        {
            return;
        }

        // The channel text goes first, separated from the message by one space, so it acts as the
        // chat command prefix.
        string chatCommand = configuration.AnnouncementChannel + " " + configuration.AnnouncementMessage;
        try
        {
            ChatSender.SendMessage(chatCommand);
            // The timer is reset and saved only after SendMessage returns; if it throws, the error
            // is logged and the countdown keeps its old start.
            configuration.LastBroadcastTime = DateTime.Now;
            configuration.Save();
        }
        catch (Exception ex)
        {
            Plugin.Log.Error(ex, "The announcement could not be sent to chat.");
        }
    }

    private void DrawToolbar()
    {
        ImGui.SetNextItemWidth(200f);
        // The query is bound by ref with a 100-byte buffer, and MatchesFilter reads it on the same
        // frame, so results update as the user types.
        ImGui.InputTextWithHint("##Search", "Search drinks or ingredients...", ref searchQuery, 100);

        ImGui.SameLine();
        ImGui.SetNextItemWidth(140f);
        if (ImGui.BeginCombo("##CategoryFilter", selectedCategoryFilter))
        {
            if (ImGui.Selectable("All", selectedCategoryFilter == "All"))
            {
                selectedCategoryFilter = "All";
            }

            // When Categories is null, only "All" is offered.
            if (configuration.Categories != null)
            {
                foreach (string cat in configuration.Categories)
                {
                    if (ImGui.Selectable(cat, selectedCategoryFilter == cat))
                    {
                        selectedCategoryFilter = cat;
                    }
                }
            }
            ImGui.EndCombo();
        }

        ImGui.SameLine();
        ImGui.SetNextItemWidth(120f);
        if (ImGui.BeginCombo("##TagFilter", selectedTagFilter))
        {
            if (ImGui.Selectable("All", selectedTagFilter == "All"))
            {
                selectedTagFilter = "All";
            }

            foreach (string tag in configuration.CustomTags)
            {
                if (ImGui.Selectable(tag, selectedTagFilter == tag))
                {
                    selectedTagFilter = tag;
                }
            }
            ImGui.EndCombo();
        }

        // Right-aligned buttons
        float buttonsWidth = 270f;
        ImGui.SameLine();
        float startX = ImGui.GetCursorPosX();
        float windowWidth = ImGui.GetWindowWidth();
        // Places the 270 px button group 16 px from the right edge. It is clamped to the cursor
        // just after the tag filter, so the buttons never overlap the filters in a narrow window.
        float rightAlignedStartX = windowWidth - buttonsWidth - 16f;

        ImGui.SameLine(Math.Max(startX, rightAlignedStartX));

        // Each colour push is popped straight after its button, and the hover check before the pop
        // refers to the Import / Export button.
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.4f, 0.65f, 1.0f));
        if (ImGui.Button("📦 Import / Export", new Vector2(130f, 0f)))
        {
            openPackageSharingCallback();
        }
        if (ImGui.IsItemHovered())
        {
            ImGui.SetTooltip("Export and import portable drink packages (.json)");
        }
        ImGui.PopStyleColor();

        ImGui.SameLine();
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.5f, 0.2f, 1.0f));
        if (ImGui.Button("+ Add Recipe", new Vector2(120f, 0f)))
        {
            // A fresh Recipe goes to the editor, and it is not added to configuration.Recipes
            // here.
            openEditorCallback(new Recipe());
        }
        ImGui.PopStyleColor();
    }

    private void DrawGalleryGrid()
    {
        float footerHeight = 36f;
        float availHeight = ImGui.GetContentRegionAvail().Y - footerHeight;

        if (ImGui.BeginChild("GalleryArea", new Vector2(0, availHeight), false, ImGuiWindowFlags.None))
        {
            float windowWidth = ImGui.GetContentRegionAvail().X;
            float fixedCardWidth = 250f;
            float spacing = ImGui.GetStyle().ItemSpacing.X;

            // With 800 px width and 8 px spacing, (800 + 8) / (250 + 8) = 3.13 gives 3 columns,
            // and a very narrow area still gets 1.
            int columns = Math.Max(1, (int)((windowWidth + spacing) / (fixedCardWidth + spacing)));
            int count = 0;

            // The loop walks every recipe, but count only counts drawn cards, so rows wrap by
            // visible position and filtered-out recipes leave no gaps.
            for (int i = 0; i < configuration.Recipes.Count; i++)
            {
                var recipe = configuration.Recipes[i];
                if (!MatchesFilter(recipe))
                {
                    continue;
                }

                // Every card except the first of a row is put on the same line; with 3 columns,
                // counts 0, 3 and 6 start new rows.
                if (count > 0 && (count % columns != 0))
                {
                    ImGui.SameLine();
                }

                DrawDrinkCard(recipe, i, fixedCardWidth);
                count++;
            }
        }
        ImGui.EndChild();
    }

    private bool MatchesFilter(Recipe recipe)
    {
        // A blank query matches everything; otherwise a case-insensitive substring hit in the
        // name, description or any tag is enough, and the category and tag filters must then also
        // pass.
        if (!string.IsNullOrWhiteSpace(searchQuery))
        {
            bool nameMatch = recipe.Name.Contains(searchQuery, StringComparison.OrdinalIgnoreCase);
            bool descMatch = recipe.Description.Contains(searchQuery, StringComparison.OrdinalIgnoreCase);
            bool tagMatch = recipe.Tags.Exists(t => t.Contains(searchQuery, StringComparison.OrdinalIgnoreCase));

            if (!nameMatch && !descMatch && !tagMatch)
            {
                return false;
            }
        }

        // The category and tag filters both ignore case.
        if (selectedCategoryFilter != "All" && !recipe.Category.Equals(selectedCategoryFilter, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (selectedTagFilter != "All" && !recipe.Tags.Contains(selectedTagFilter, StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    private void DrawDrinkCard(Recipe recipe, int index, float cardWidth)
    {
        // Scoping IDs by recipe Id keeps the identical "View" and "Edit" labels distinct across
        // cards, and it is popped at the end with the two style vars.
        ImGui.PushID(recipe.Id.ToString());

        ImGui.PushStyleVar(ImGuiStyleVar.ChildRounding, 6.0f);
        ImGui.PushStyleVar(ImGuiStyleVar.WindowPadding, new Vector2(8, 8));

        float cardHeight = 265f;
        // Tags ["sweet", "iced"] become "#sweet #iced", and null or empty tags give an empty
        // string that shows as "No tags".
        string tagText = recipe.Tags != null && recipe.Tags.Count > 0 ? string.Join(" ", recipe.Tags.Select(t => $"#{t}")) : string.Empty;

        if (ImGui.BeginChild($"Card_{recipe.Id}", new Vector2(cardWidth, cardHeight), true, ImGuiWindowFlags.NoScrollbar | ImGuiWindowFlags.NoScrollWithMouse))
        {
            // N0 adds group separators with no decimals, so 15000 shows as "15,000 Gil" in a
            // culture that uses commas.
            string priceLabelStr = $"{recipe.PriceGil:N0} Gil";
            float priceWidth = ImGui.CalcTextSize(priceLabelStr).X;

            ImGui.PushTextWrapPos(Math.Max(20f, cardWidth - priceWidth - 20f));
            ImGui.TextColored(ImGuiColors.DalamudYellow, $"[{recipe.Category}]");
            ImGui.PopTextWrapPos();

            // The price is right-aligned near the card edge: with a 70 px price on a 250 px card
            // it starts at 166, while the category wraps at 160, and a wide price is held at 50.
            ImGui.SameLine(Math.Max(50f, cardWidth - priceWidth - 14f));
            ImGui.TextColored(ImGuiColors.ParsedGold, priceLabelStr);
            ImGui.Separator();

            ImGui.PushTextWrapPos(cardWidth - 16f);
            ImGui.TextColored(ImGuiColors.DalamudWhite, recipe.Name);
            ImGui.PopTextWrapPos();
            ImGui.Spacing();

            Vector2 iconSize = new Vector2(72f, 72f);
            iconRenderer.DrawDrinkIcon(recipe, iconSize);

            ImGui.SameLine(0, 12);

            ImGui.BeginGroup();
            ImGui.Spacing();
            ImGui.TextColored(ImGuiColors.DalamudYellow, $"{recipe.Steps.Count} steps");
            ImGui.Spacing();
            ImGui.TextDisabled($"{recipe.TimesServed}x served");
            ImGui.EndGroup();

            ImGui.Spacing();
            ImGui.Separator();

            if (tagText.Length > 0)
            {
                float wrapWidth = cardWidth - 16f;
                float lineHeight = ImGui.GetTextLineHeight();
                Vector2 textSize = ImGui.CalcTextSize(tagText, false, wrapWidth);
                // Wrapped tag text taller than about two lines is drawn at 82% scale, so with a 17
                // px line height it shrinks once it passes 35.7 px; the size is measured at full
                // scale first.
                bool needsSmallFont = textSize.Y > (lineHeight * 2.1f);

                if (needsSmallFont)
                {
                    ImGui.SetWindowFontScale(0.82f);
                }

                ImGui.PushTextWrapPos(wrapWidth);
                ImGui.TextColored(ImGuiColors.HealerGreen, tagText);
                ImGui.PopTextWrapPos();

                if (needsSmallFont)
                {
                    // The scale is restored so the buttons below draw at normal size.
                    ImGui.SetWindowFontScale(1.0f);
                }
            }
            else
            {
                ImGui.TextDisabled("No tags");
            }

            // The separator and buttons sit at fixed offsets from the card top, at 217 and 227 px
            // for a 265 px card, so the buttons line up at the bottom of every card.
            ImGui.SetCursorPosY(cardHeight - 48f);
            ImGui.Separator();
            ImGui.SetCursorPosY(cardHeight - 38f);

            float btnHeight = 30f;
            // On a 250 px card, (250 - 24) / 2 gives two buttons of 113 px.
            float colBtnWidth = Math.Max(40f, (cardWidth - 24f) / 2f);

            if (ImGui.Button("View", new Vector2(colBtnWidth, btnHeight)))
            {
                openViewerCallback(recipe);
            }
            ImGui.SameLine();
            if (ImGui.Button("Edit", new Vector2(colBtnWidth, btnHeight)))
            {
                openEditorCallback(recipe);
            }

            // A context popup attaches to the last item drawn, the Edit button, so right-clicking
            // that button opens this menu.
            if (ImGui.BeginPopupContextItem($"##CardPopup_{recipe.Id}", ImGuiPopupFlags.MouseButtonRight))
            {
                if (ImGui.MenuItem("View Recipe"))
                {
                    openViewerCallback(recipe);
                }
                if (ImGui.MenuItem("Edit Recipe"))
                {
                    openEditorCallback(recipe);
                }
                if (ImGui.MenuItem("Quick +1 Served"))
                {
                    recipe.TimesServed++;
                    // Counts as a served drink does: the recipe's session and lifetime counts, the
                    // session and the lifetime totals, then saves.
                    recipe.LifetimeTimesServed++;
                    configuration.SessionDrinksServed++;
                    configuration.SessionGilEarned += recipe.PriceGil;
                    configuration.TotalDrinksServed++;
                    configuration.TotalGilEarned += recipe.PriceGil;
                    configuration.Save();
                }
                if (ImGui.MenuItem("Duplicate Recipe"))
                {
                    // The copy is appended to the end of the list, so it shows last in the gallery
                    // when it passes the filters.
                    var clone = recipe.Clone();
                    configuration.Recipes.Add(clone);
                    configuration.Save();
                }
                ImGui.Separator();
                if (ImGui.MenuItem("Delete Recipe"))
                {
                    // The recipe is removed by reference and saved at once, with no confirmation
                    // step.
                    configuration.Recipes.Remove(recipe);
                    configuration.Save();
                }
                ImGui.EndPopup();
            }
        }
        ImGui.EndChild();

        ImGui.PopStyleVar(2);
        ImGui.PopID();
    }

    private void DrawFooterStatus()
    {
        ImGui.AlignTextToFramePadding();

        const string resetButtonText = "Reset Session";
        // The 36 px added to the text width is padding so the label fits inside the button.
        float resetButtonWidth = ImGui.CalcTextSize(resetButtonText).X + 36.0f;

        ImGui.TextColored(ImGuiColors.DalamudYellow, "Session Stats:");
        ImGui.SameLine();
        ImGui.TextUnformatted($"Drinks Served: {configuration.SessionDrinksServed} | Total Revenue: {configuration.SessionGilEarned:N0} Gil");

        // This puts the reset button 16 px from the window's right edge.
        ImGui.SameLine(ImGui.GetWindowWidth() - (resetButtonWidth + 16.0f));
        if (ImGui.Button(resetButtonText, new Vector2(resetButtonWidth, 28f)))
        {
            // ImGui hashes a "###" label from the "###" on, so the popup is opened by the modal's
            // full title, as the recipe editor opens its delete modal.
            ImGui.OpenPopup("Confirm Session Reset###ConfirmResetSessionModal");
        }

        // The modal is submitted every frame, but BeginPopupModal returns true only after
        // OpenPopup has opened it in this same ID scope.
        DrawConfirmResetModal();
    }

    private void DrawConfirmResetModal()
    {
        // ImGuiCond.Appearing centres the modal on the main viewport only when it opens, so the
        // user can move it afterwards.
        var center = ImGui.GetCenter(ImGui.GetMainViewport());
        ImGui.SetNextWindowPos(center, ImGuiCond.Appearing, new Vector2(0.5f, 0.5f));

        // Passing isOpen by ref gives the modal a close button, and the local resets to true on
        // each frame.
        bool isOpen = true;
        if (ImGui.BeginPopupModal("Confirm Session Reset###ConfirmResetSessionModal", ref isOpen, ImGuiWindowFlags.AlwaysAutoResize))
        {
            ImGui.TextColored(ImGuiColors.DalamudYellow, "Reset Current Shift Session Stats?");
            ImGui.TextDisabled("This will reset drinks served and revenue for this session back to 0.");
            ImGui.Spacing();
            ImGui.Separator();
            ImGui.Spacing();

            ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.7f, 0.2f, 0.2f, 1.0f));
            if (ImGui.Button("Yes, Reset Session", new Vector2(160, 28)))
            {
                // Only the session totals and each recipe's TimesServed are cleared, so the
                // lifetime and total counts stay as they were.
                configuration.SessionDrinksServed = 0;
                configuration.SessionGilEarned = 0;
                foreach (var recipe in configuration.Recipes)
                {
                    recipe.TimesServed = 0;
                }
                configuration.Save();
                ImGui.CloseCurrentPopup();
            }
            ImGui.PopStyleColor();

            ImGui.SameLine(0.0f, 20.0f);
            if (ImGui.Button("Cancel", new Vector2(100, 28)))
            {
                ImGui.CloseCurrentPopup();
            }
            ImGui.EndPopup();
        }
    }
}
