/*
 * Draws an ImGui window for editing one recipe. The window has three tabs: general details with
 * icon styling, a reorderable list of timed macro steps, and a raw-text macro importer. A footer
 * row holds Save, Cancel and Delete. Every tab writes straight into the one Recipe object held in
 * currentRecipe, which SetRecipe replaces. That recipe is added to configuration.Recipes only on
 * Save, when it was not already listed, and the configuration is persisted on Save or on a
 * confirmed delete. Within each frame, step edits, inserts and drag reorders change the recipe's
 * Steps list directly.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using BartenderHelper.Models;
using BartenderHelper.Services;
using Dalamud.Interface;
using Dalamud.Interface.Colors;
using Dalamud.Interface.Windowing;

namespace BartenderHelper.Windows;

public class RecipeEditorWindow : Window, IDisposable
{
    private readonly Configuration configuration;
    private readonly DrinkIconRenderer iconRenderer;

    /// <summary>
    /// Holds a reference to the caller's recipe, not a copy, so every widget change lands on that
    /// object at once. Save only adds it to the list if needed and persists; Cancel only closes.
    /// </summary>
    private Recipe currentRecipe;
    private string rawMacroInput;
    private string tagInput;
    private bool isEditingExisting;
    /// <summary>
    /// A 1-based slot where quick-snippet and "Add step" inserts go. It is kept within 1 to
    /// Steps.Count + 1, where the top value means append.
    /// </summary>
    private int addTargetPosition;

    public RecipeEditorWindow(Configuration configuration, DrinkIconRenderer iconRenderer)
        : base("BartenderHelper — Recipe Editor###BartenderHelperEditorWindow", ImGuiWindowFlags.NoScrollbar)
    {
        this.configuration = configuration;
        this.iconRenderer = iconRenderer;
        currentRecipe = new Recipe();
        rawMacroInput = string.Empty;
        tagInput = string.Empty;
        addTargetPosition = 1;

        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(600, 520),
            MaximumSize = new Vector2(1200, 900),
        };
        Size = new Vector2(750, 650);
        SizeCondition = ImGuiCond.FirstUseEver;
    }

    public void SetRecipe(Recipe recipe)
    {
        currentRecipe = recipe;
        // Decides whether Save adds the recipe to the list and whether the Delete button is shown.
        // It depends on configuration.Recipes already containing this object.
        isEditingExisting = configuration.Recipes.Contains(recipe);
        tagInput = string.Join(", ", currentRecipe.Tags);
        rawMacroInput = string.Empty;
        // Points the insert slot just past the last step. With 4 steps it becomes 5, so the next
        // added step is appended; with 0 steps it becomes 1.
        addTargetPosition = Math.Max(1, currentRecipe.Steps.Count + 1);
    }

    public void Dispose()
    {
    }

    public override void Draw()
    {
        // The using scope pops the theme when Draw returns, including through the early return
        // below.
        using var _ = ThemeApplier.PushTheme(configuration.SelectedTheme);
        
        if (currentRecipe == null)
            return;

        ImGui.TextColored(ImGuiColors.DalamudOrange, isEditingExisting ? $"Edit Recipe: {currentRecipe.Name}" : "Create New Drink Recipe");
        ImGui.Separator();

        if (ImGui.BeginTabBar("EditorTabs"))
        {
            if (ImGui.BeginTabItem("Recipe Information"))
            {
                DrawGeneralSettings();
                ImGui.EndTabItem();
            }

            if (ImGui.BeginTabItem("Action Steps & Macro Sequence"))
            {
                DrawStepSequenceEditor();
                ImGui.EndTabItem();
            }

            if (ImGui.BeginTabItem("Import Raw Text Macro"))
            {
                DrawRawMacroImporter();
                ImGui.EndTabItem();
            }

            ImGui.EndTabBar();
        }

        ImGui.Separator();
        DrawFooterButtons();
    }

    private void DrawGeneralSettings()
    {
        var name = currentRecipe.Name;
        if (ImGui.InputText("Drink Name", ref name, 100)) currentRecipe.Name = name;

        var desc = currentRecipe.Description;
        if (ImGui.InputTextMultiline("Description", ref desc, 300, new Vector2(0, 60))) currentRecipe.Description = desc;

        var price = currentRecipe.PriceGil;
        // Negative values typed or stepped into the field are stored as 0, so the price never goes
        // below zero.
        if (ImGui.InputInt("Price (Gil)", ref price, 500, 1000)) currentRecipe.PriceGil = Math.Max(0, price);

        var currentCategory = currentRecipe.Category;
        if (ImGui.BeginCombo("Category", currentCategory))
        {
            // A built-in list is used whenever the configured categories are null or empty. An
            // empty configured list therefore still offers choices.
            var categories = configuration.Categories is { Count: > 0 } ? configuration.Categories : new List<string>
            {
                "Cocktail", "Mocktail", "Wine", "Beer", "Hot Drink", "Specialty"
            };
            foreach (var cat in categories)
            {
                if (ImGui.Selectable(cat, currentCategory == cat))
                {
                    currentRecipe.Category = cat;
                }
            }
            ImGui.EndCombo();
        }

        // The tag list is rebuilt from the text on every edit. Pieces between commas are trimmed,
        // and empty ones are dropped.
        if (ImGui.InputText("Tags (comma separated)", ref tagInput, 200))
        {
            currentRecipe.Tags.Clear();
            // For example, " Rum, ,Lime ,," gives two tags, "Rum" and "Lime". The text box keeps
            // the raw string until SetRecipe rebuilds it from the tags.
            foreach (var t in tagInput.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                currentRecipe.Tags.Add(t.Trim());
        }

        DrawIconStudioControls();
    }

    private void DrawIconStudioControls()
    {
        ImGui.Spacing();
        ImGui.Separator();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "🎨 Drink Icon Studio");
        ImGui.Spacing();

        iconRenderer.DrawDrinkIcon(currentRecipe, new Vector2(96, 96));
        ImGui.SameLine(0, 16);

        ImGui.BeginGroup();
        var mode = currentRecipe.IconMode;
        // IconMode selects which branch below is drawn: 0 picks a game icon id, and 1 edits glass
        // shape and colours.
        if (ImGui.RadioButton("FFXIV Game Icon", ref mode, 0)) currentRecipe.IconMode = 0;
        ImGui.SameLine();
        if (ImGui.RadioButton("Custom Icon", ref mode, 1)) currentRecipe.IconMode = 1;

        if (currentRecipe.IconMode == 0)
        {
            ImGui.SetNextItemWidth(280);
            if (ImGui.BeginCombo("Select FFXIV Drink Icon", GetIconItemName(currentRecipe.GameIconId)))
            {
                foreach (var i in IconDatabase.DrinkIcons)
                {
                    if (ImGui.Selectable($"{i.Name} (Icon #{i.IconId})", currentRecipe.GameIconId == i.IconId))
                        currentRecipe.GameIconId = i.IconId;
                }
                ImGui.EndCombo();
            }
        }
        else
        {
            ImGui.SetNextItemWidth(180);
            if (ImGui.BeginCombo("Glass Shape", currentRecipe.GlassShape))
            {
                foreach (var shape in IconDatabase.GlassShapes)
                {
                    if (ImGui.Selectable(shape, currentRecipe.GlassShape == shape))
                        currentRecipe.GlassShape = shape;
                }
                ImGui.EndCombo();
            }

            // Recipes store 0xRRGGBBAA and ImGui packs 0xAABBGGRR, so the bytes are reversed both ways.
            var liquidCol = ImGui.ColorConvertU32ToFloat4(BinaryPrimitives.ReverseEndianness(currentRecipe.LiquidColorRgba));
            if (ImGui.ColorEdit4("Liquid Color", ref liquidCol, ImGuiColorEditFlags.AlphaBar | ImGuiColorEditFlags.NoInputs))
                currentRecipe.LiquidColorRgba = BinaryPrimitives.ReverseEndianness(ImGui.ColorConvertFloat4ToU32(liquidCol));

            // A stored zero is shown as a fixed fallback colour. That colour is written back only
            // if the user changes this picker.
            var bgCol = ImGui.ColorConvertU32ToFloat4(BinaryPrimitives.ReverseEndianness(currentRecipe.BgColorRgba != 0 ? currentRecipe.BgColorRgba : 0xFFFFFFFF));
            if (ImGui.ColorEdit4("Background Color", ref bgCol, ImGuiColorEditFlags.AlphaBar | ImGuiColorEditFlags.NoInputs))
                currentRecipe.BgColorRgba = BinaryPrimitives.ReverseEndianness(ImGui.ColorConvertFloat4ToU32(bgCol));

            var borderCol = ImGui.ColorConvertU32ToFloat4(BinaryPrimitives.ReverseEndianness(currentRecipe.BgBorderColorRgba != 0 ? currentRecipe.BgBorderColorRgba : 0xB3B3C0FFu));
            if (ImGui.ColorEdit4("Border Color", ref borderCol, ImGuiColorEditFlags.AlphaBar | ImGuiColorEditFlags.NoInputs))
                currentRecipe.BgBorderColorRgba = BinaryPrimitives.ReverseEndianness(ImGui.ColorConvertFloat4ToU32(borderCol));
        }

        ImGui.SetNextItemWidth(220);
        if (ImGui.BeginCombo("Garnish Overlay", GetGarnishItemName(currentRecipe.GarnishIconId)))
        {
            foreach (var g in IconDatabase.GarnishIcons)
            {
                if (ImGui.Selectable(g.Name, currentRecipe.GarnishIconId == g.IconId))
                    currentRecipe.GarnishIconId = g.IconId;
            }
            ImGui.EndCombo();
        }
        ImGui.EndGroup();
    }

    private string GetIconItemName(int id)
    {
        var item = IconDatabase.DrinkIcons.Find(i => i.IconId == id);
        // Unknown ids still get a label, so the combo preview never shows blank.
        return item != null ? $"{item.Name} (#{item.IconId})" : $"Icon #{id}";
    }

    private string GetGarnishItemName(int id)
    {
        var item = IconDatabase.GarnishIcons.Find(i => i.IconId == id);
        // A garnish id of 0 that is not in the database reads "None"; any other unknown id shows
        // its number.
        return item != null ? item.Name : id == 0 ? "None" : $"Icon #{id}";
    }

    private unsafe void DrawStepSequenceEditor()
    {
        ImGui.TextDisabled("Tip: Drag step handles [#] to reorder actions. Adjust intermediate delay in seconds after each step.");
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "Quick Snippets:");
        ImGui.SameLine();
        if (ImGui.Button("+ /shakedrink")) AddActionStep("/shakedrink motion", 5.0f);
        ImGui.SameLine();
        if (ImGui.Button("+ /yes")) AddActionStep("/yes motion", 3.0f);
        ImGui.SameLine();
        if (ImGui.Button("+ /cheer")) AddActionStep("/cheer motion", 3.0f);
        ImGui.SameLine();
        if (ImGui.Button("+ /trade <t>")) AddActionStep("/trade <t>", 2.0f);
        ImGui.SameLine(0, 15);
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.5f, 0.8f, 1.0f));
        if (ImGui.Button("+ Add step")) AddActionStep("/em prepares the drink...", 3.0f);
        ImGui.PopStyleColor();
        ImGui.SameLine(0, 10);
        ImGui.TextUnformatted("at pos:");
        ImGui.SameLine(0, 5);
        ImGui.SetNextItemWidth(55);
        // The highest slot is one past the end. With 3 steps the field clamps to 1–4, and with
        // none it is fixed at 1.
        var maxPos = Math.Max(1, currentRecipe.Steps.Count + 1);
        if (ImGui.InputInt("##TargetPos", ref addTargetPosition, 0, 0))
        {
            addTargetPosition = Math.Clamp(addTargetPosition, 1, maxPos);
        }
        if (ImGui.IsItemHovered())
            ImGui.SetTooltip($"New steps will be inserted at Step #{addTargetPosition} (1 to {maxPos})");

        ImGui.Separator();
        // Leaves 46 pixels under the scrolling step list for the footer separator and buttons
        // drawn after the tab bar.
        float stepHeight = ImGui.GetContentRegionAvail().Y - 46.0f;
        if (ImGui.BeginChild("StepListChild", new Vector2(0, stepHeight), true))
        {
            if (currentRecipe.Steps.Count == 0)
                ImGui.TextDisabled("No action steps yet. Add a step or import a macro text block.");

            // A drop is only recorded during the loop and applied after it, so the list is not
            // reordered while the rows are still being drawn.
            int dragSourceIdx = -1;
            int dragTargetIdx = -1;

            for (int i = 0; i < currentRecipe.Steps.Count; i++)
            {
                var step = currentRecipe.Steps[i];
                // Mixing the index with the step Id keeps widget IDs distinct between rows that
                // share the same command text.
                ImGui.PushID($"Step_{i}_{step.Id}");

                float rowStartY = ImGui.GetCursorPosY();
                float cardHeight = 90.0f;
                float btnHandleHeight = 54.0f;
                // (90 − 54) / 2 = 18, so the handle and Delete buttons sit vertically centred in
                // the 90-pixel card.
                float buttonY = (cardHeight - btnHandleHeight) / 2;

                if (ImGui.BeginChild($"StepCard_{i}", new Vector2(0, cardHeight), true,
                    ImGuiWindowFlags.NoScrollbar | ImGuiWindowFlags.NoScrollWithMouse))
                {
                    ImGui.SetCursorPosY(buttonY);
                    float availWidth = ImGui.GetContentRegionAvail().X;
                    float handleWidth = 110.0f;
                    float deleteWidth = 70.0f;
                    // The command and wait fields take the width left after the handle, the Delete
                    // button and 20 pixels of gaps. For example, 500 available gives 300, and the
                    // width never drops below 100.
                    float commandWidth = Math.Max(100.0f, availWidth - handleWidth - deleteWidth - 20.0f);
                    // 1. Drag Handle Button
                    if (step.IsChained)
                    {
                        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.18f, 0.42f, 0.65f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.24f, 0.50f, 0.75f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.30f, 0.58f, 0.85f, 1.0f));
                    }
                    else if (step.UseSettingsDelay)
                    {
                        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.55f, 0.35f, 0.12f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.65f, 0.42f, 0.16f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.75f, 0.50f, 0.20f, 1.0f));
                    }
                    else
                    {
                        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.28f, 0.28f, 0.35f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.35f, 0.35f, 0.45f, 1.0f));
                        ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.40f, 0.40f, 0.52f, 1.0f));
                    }
                    ImGui.Button($"Step #{i + 1}##Handle_{i}", new Vector2(handleWidth, btnHandleHeight));
                    // Each of the three colour branches pushes exactly three colours, so one pop
                    // of three always balances them.
                    ImGui.PopStyleColor(3);

                    if (ImGui.IsItemHovered())
                        ImGui.SetTooltip($"Drag Step #{i + 1} to reorder");

                    if (ImGui.BeginDragDropSource())
                    {
                        // The payload is the row index as a 4-byte int. The drop target below
                        // accepts only data of exactly that size.
                        var idxBytes = BitConverter.GetBytes(i);
                        ImGui.SetDragDropPayload("DRAG_STEP_INDEX", idxBytes);
                        ImGui.Text($"Move Step #{i + 1}: {step.Command}");
                        ImGui.EndDragDropSource();
                    }

                    if (ImGui.BeginDragDropTarget())
                    {
                        var payload = ImGui.AcceptDragDropPayload("DRAG_STEP_INDEX");
                        if (payload.Handle != null && payload.IsDelivery() && payload.Data != null && payload.DataSize == 4)
                        {
                            // The payload data is read back as the int the source wrote. Which row
                            // it names is checked again against Steps.Count before the move.
                            dragSourceIdx = *(int*)payload.Data;
                            dragTargetIdx = i;
                        }
                        ImGui.EndDragDropTarget();
                    }

                    ImGui.SameLine(0, 10);

                    // 2. Command
                    ImGui.BeginGroup();
                    var cmd = step.Command;
                    ImGui.SetNextItemWidth(commandWidth);
                    if (ImGui.InputText($"##Cmd_{i}", ref cmd, 300)) step.Command = cmd;

                    // 3. Delay
                    bool isDelayLocked = step.IsChained || step.UseSettingsDelay;
                    // A chained or settings-delay step shows the global delay and cannot be
                    // edited. Its own DelaySeconds is left untouched, so switching both modes off
                    // restores the old manual value.
                    float activeDelay = isDelayLocked ? configuration.ChainedStepDelaySeconds : step.DelaySeconds;

                    if (isDelayLocked)
                        ImGui.BeginDisabled();

                    // Converts the global delay to whole milliseconds for display; for example,
                    // 0.25 s shows as 250ms.
                    int globalMs = (int)Math.Round(configuration.ChainedStepDelaySeconds * 1000.0f);
                    ImGui.SetNextItemWidth(commandWidth);
                    // In locked modes the format string is literal text with no %f, so the field
                    // displays the mode label instead of the float.
                    string formatSpecifier = step.IsChained ? $"{globalMs}ms (chained)" :
                                             step.UseSettingsDelay ? $"{globalMs}ms (settings)" : "%.1f s";
                    if (ImGui.InputFloat($"Wait (sec)##Delay_{i}", ref activeDelay, 0.5f, 1.0f, formatSpecifier))
                    {
                        if (!isDelayLocked)
                            step.DelaySeconds = Math.Max(0.0f, activeDelay);
                    }
                    if (isDelayLocked)
                        ImGui.EndDisabled();

                    ImGui.EndGroup();

                    // 4. Delete
                    ImGui.SameLine(0, 10);
                    ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.6f, 0.2f, 0.2f, 1.0f));
                    // Removing the row ends this card's child, ID and colour early and leaves the
                    // loop. The rest of the list is redrawn from the shortened Steps on the next
                    // frame.
                    if (ImGui.Button($"Delete##Del_{i}", new Vector2(deleteWidth, btnHandleHeight)))
                    {
                        currentRecipe.Steps.RemoveAt(i);
                        ImGui.PopStyleColor();
                        ImGui.EndChild();
                        ImGui.PopID();
                        break;
                    }
                    ImGui.PopStyleColor();
                }
                ImGui.EndChild();

                // The two toggles below are drawn on the foreground list at this card's top edge,
                // between it and the previous card. The first step has no predecessor, so it never
                // gets them.
                float currentYAfterCard = ImGui.GetCursorPosY();
                if (i > 0)
                {
                    Vector2 windowPos = ImGui.GetWindowPos();
                    float windowH = ImGui.GetWindowHeight();
                    float scrollY = ImGui.GetScrollY();

                    // Converts the card's top from window-local cursor Y to screen Y after
                    // scrolling. The buttons are drawn only when that point lies within the
                    // window, with 5 pixels of slack at either edge.
                    float midYAbs = windowPos.Y + rowStartY - scrollY;
                    if (midYAbs >= windowPos.Y - 5.0f && midYAbs <= windowPos.Y + windowH + 5.0f)
                    {
                        float xCenter = windowPos.X + ImGui.GetWindowWidth() / 2.0f;
                        Vector2 chainTopBtnCenter = new Vector2(xCenter - 20.0f, midYAbs);
                        Vector2 delayTopBtnCenter = new Vector2(xCenter + 20.0f, midYAbs);
                        int globalMs = (int)Math.Round(configuration.ChainedStepDelaySeconds * 1000.0f);

                        uint chainActiveColor = ImGui.ColorConvertFloat4ToU32(new Vector4(0.15f, 0.48f, 0.75f, 1.0f)); // blue
                        uint delayActiveColor = ImGui.ColorConvertFloat4ToU32(new Vector4(0.75f, 0.48f, 0.15f, 1.0f)); // orange

                        string chainTooltip = step.IsChained ? $"Step #{i + 1} is chained to Step #{i}! (Executes fast in {globalMs}ms)" : $"Click to chain Step #{i + 1} to execute fast immediately after Step #{i}.";
                        string delayTooltip = step.UseSettingsDelay ? $"Active: Using global settings delay ({globalMs}ms). Click to deactivate and use manual wait timer." : $"Deactivated: Using manual wait timer. Click to activate global settings delay ({globalMs}ms).";

                        var foregroundDrawList = ImGui.GetForegroundDrawList();
                        // The chain and clock toggles are independent. If both are set, chaining
                        // wins the handle colour and label, while either one locks the delay
                        // field.
                        if (DrawStraddleButton(foregroundDrawList, FontAwesomeIcon.Link.ToIconString(), chainTopBtnCenter, step.IsChained, chainActiveColor, chainTooltip))
                        {
                            step.IsChained = !step.IsChained;
                        }

                        if (DrawStraddleButton(foregroundDrawList, FontAwesomeIcon.Clock.ToIconString(), delayTopBtnCenter, step.UseSettingsDelay, delayActiveColor, delayTooltip))
                        {
                            step.UseSettingsDelay = !step.UseSettingsDelay;
                        }
                    }
                    // Puts the cursor back below the card so the next card starts in the right
                    // place.
                    ImGui.SetCursorPosY(currentYAfterCard);
                }
                ImGui.PopID();
            }

            // For example, dragging index 0 onto index 2 in a three-step list removes the first
            // step and inserts it at 2, making it the last step.
            if (dragSourceIdx >= 0 && dragTargetIdx >= 0 && dragSourceIdx != dragTargetIdx && dragSourceIdx < currentRecipe.Steps.Count && dragTargetIdx < currentRecipe.Steps.Count)
            {
                var s = currentRecipe.Steps[dragSourceIdx];
                currentRecipe.Steps.RemoveAt(dragSourceIdx);
                currentRecipe.Steps.Insert(dragTargetIdx, s);
            }
        }
        ImGui.EndChild();
    }

    private void AddActionStep(string command, float delaySeconds)
    {
        // Turns the 1-based slot into a list index clamped to 0..Count. A stale slot larger than
        // the list therefore appends instead of throwing.
        int index = Math.Clamp(addTargetPosition - 1, 0, currentRecipe.Steps.Count);
        currentRecipe.Steps.Insert(index, new RecipeStep
        {
            Command = command,
            DelaySeconds = delaySeconds,
        });
        // Moves the slot to just after the new step, so repeated clicks add steps in order. For
        // example, inserting at slot 2 of 3 steps leaves the slot at 3 with 4 steps.
        addTargetPosition = Math.Clamp(index + 2, 1, currentRecipe.Steps.Count + 1);
    }

    private void DrawRawMacroImporter()
    {
        ImGui.TextColored(ImGuiColors.DalamudYellow, "Paste FFXIV Text Macro Block:");
        ImGui.TextDisabled("Lines ending with <wait.X> will automatically have delays extracted and converted into drag & drop steps.");
        ImGui.InputTextMultiline("##RawMacroInput", ref rawMacroInput, 2000, new Vector2(-1, 260));
        
        if (ImGui.Button("Parse & Append to Action Steps", new Vector2(280, 36)))
        {
            // Parsed steps are always appended to the end, whatever the insert slot says. Each
            // call passes 3 seconds as the parser's second argument.
            var parsedSteps = MacroParser.ParseMacroText(rawMacroInput, 3.0f);
            if (parsedSteps.Count > 0)
            {
                currentRecipe.Steps.AddRange(parsedSteps);
                // The text box is cleared only when something was parsed. Input that yields no
                // steps stays in the box for editing.
                rawMacroInput = string.Empty;
            }
        }
    }

    private void DrawFooterButtons()
    {
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.6f, 0.2f, 1.0f));
        if (ImGui.Button("Save Recipe", new Vector2(140, 32)))
        {
            // New recipes are added on Save only. An existing recipe is already in the list and
            // has been edited in place, so Save just persists it.
            if (!isEditingExisting)
                configuration.Recipes.Add(currentRecipe);
            
            configuration.Save();
            IsOpen = false;
        }
        ImGui.PopStyleColor();
        
        ImGui.SameLine();
        if (ImGui.Button("Cancel", new Vector2(100, 32)))
        {
            IsOpen = false;
        }

        if (isEditingExisting)
        {
            // The delete button is placed 140 pixels from the window's right edge, so it stays
            // right-aligned as the window resizes.
            ImGui.SameLine(ImGui.GetWindowWidth() - 140);
            ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.75f, 0.2f, 0.2f, 1.0f));
            if (ImGui.Button("Delete Recipe", new Vector2(120, 32)))
            {
                ImGui.OpenPopup("Delete Recipe Confirmation###ConfirmDeleteRecipeModal");
            }
            ImGui.PopStyleColor();
        }

        DrawConfirmDeleteModal();
    }

    private void DrawConfirmDeleteModal()
    {
        // Centres the confirmation on the main viewport each time it appears. The ### suffix gives
        // it the same ID that OpenPopup used in the footer.
        ImGui.SetNextWindowPos(ImGui.GetCenter(ImGui.GetMainViewport()), ImGuiCond.Appearing, new Vector2(0.5f, 0.5f));
        bool isOpen = true;
        if (ImGui.BeginPopupModal("Delete Recipe Confirmation###ConfirmDeleteRecipeModal", ref isOpen, ImGuiWindowFlags.AlwaysAutoResize))
        {
            ImGui.TextColored(ImGuiColors.DalamudOrange, $"Are you sure you want to delete '{currentRecipe.Name}'?");
            ImGui.TextDisabled("This action cannot be undone.");
            ImGui.Spacing();
            ImGui.Separator();
            ImGui.Spacing();

            ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.8f, 0.2f, 0.2f, 1.0f));
            if (ImGui.Button("Yes, Delete Recipe", new Vector2(160, 30)))
            {
                // Removes every entry that shares this recipe's Id or is the same object, then
                // persists and closes both the popup and the editor.
                configuration.Recipes.RemoveAll(r => r.Id == currentRecipe.Id || r == currentRecipe);
                configuration.Save();
                ImGui.CloseCurrentPopup();
                IsOpen = false;
            }
            ImGui.PopStyleColor();

            ImGui.SameLine(0, 20);
            if (ImGui.Button("Cancel", new Vector2(100, 30)))
            {
                ImGui.CloseCurrentPopup();
            }
            ImGui.EndPopup();
        }
    }

    /// <summary>
    /// Draws a small icon toggle straight onto the given draw list at a screen-space centre. It
    /// returns true on the frame the left button is pressed over it, and it keeps no state of its
    /// own.
    /// </summary>
    private bool DrawStraddleButton(ImDrawListPtr drawList, string iconString, Vector2 centerPos, bool active, uint activeColor, string tooltipText)
    {
        Vector2 size = new Vector2(38.0f, 26.0f);
        Vector2 min = centerPos - size / 2.0f;
        Vector2 max = centerPos + size / 2.0f;

        // Hover and click are tested against the raw rectangle and not an ImGui item, so only
        // while no other window or popup covers this window at the mouse.
        bool isHovered = ImGui.IsWindowHovered(ImGuiHoveredFlags.RootAndChildWindows) && ImGui.IsMouseHoveringRect(min, max);
        bool isClicked = isHovered && ImGui.IsMouseClicked(ImGuiMouseButton.Left);

        uint normalColor = ImGui.ColorConvertFloat4ToU32(new Vector4(0.20f, 0.20f, 0.25f, 1.0f));
        uint hoverColor = active ? ImGui.ColorConvertFloat4ToU32(new Vector4(0.25f, 0.6f, 0.9f, 1.0f)) : ImGui.ColorConvertFloat4ToU32(new Vector4(0.32f, 0.32f, 0.40f, 1.0f));

        // An active toggle keeps its active colour even while hovered; only an inactive one shows
        // the hover colour.
        uint btnColor = active ? activeColor : isHovered ? hoverColor : normalColor;
        uint borderColor = ImGui.ColorConvertFloat4ToU32(new Vector4(0.5f, 0.5f, 0.6f, 1.0f));
        uint iconColor = ImGui.ColorConvertFloat4ToU32(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));

        drawList.AddRectFilled(min, max, btnColor, 6.0f);
        drawList.AddRect(min, max, borderColor, 6.0f, ImDrawFlags.None, 1.2f);

        ImGui.PushFont(UiBuilder.IconFont);
        Vector2 iconSize = ImGui.CalcTextSize(iconString);
        float iconFontSize = ImGui.GetFontSize();
        ImGui.PopFont();

        // The icon size is measured with the icon font pushed, then popped. That size centres the
        // glyph in the 38×26 box, and the glyph is drawn with the same font at the measured font
        // size.
        Vector2 iconPos = new Vector2(min.X + (size.X - iconSize.X) / 2.0f, min.Y + (size.Y - iconSize.Y) / 2.0f);
        drawList.AddText(UiBuilder.IconFont, iconFontSize, iconPos, iconColor, iconString);

        if (isHovered && !string.IsNullOrEmpty(tooltipText))
            ImGui.SetTooltip(tooltipText);

        return isClicked;
    }
}
