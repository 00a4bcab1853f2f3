/*
 * Shows the recipe currently loaded in the shared MacroExecutor as an ImGui window with playback
 * controls, a progress bar and a step list. The window keeps no recipe or progress of its own:
 * SetRecipe stops the executor and loads into it, and every Draw reads the recipe, index, timers
 * and flags back from it. Toggling automatic mode writes both the configuration and the executor
 * and then saves. Each frame applies the selected theme, then draws the header, controls, progress
 * bar and steps in that order.
 */
using System;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Colors;
using Dalamud.Interface.Windowing;
using BartenderHelper.Models;
using BartenderHelper.Services;

namespace BartenderHelper.Windows;

public class RecipeViewerWindow : Window, IDisposable
{
    private readonly Configuration configuration;
    private readonly MacroExecutor executor;
    private readonly DrinkIconRenderer iconRenderer;

    /// <summary>
    /// In ImGui only the text after ### is the window ID, so the visible title can change without
    /// losing saved position and size.
    /// </summary>
    public RecipeViewerWindow(Configuration configuration, MacroExecutor executor, DrinkIconRenderer iconRenderer)
        : base("BartenderHelper — Recipe Viewer###BartenderHelperViewerWindow")
    {
        this.configuration = configuration;
        this.executor = executor;
        this.iconRenderer = iconRenderer;

        this.SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(500, 400),
            MaximumSize = new Vector2(900, 750)
        };

        this.Size = new Vector2(650, 500);
        // FirstUseEver applies the 650x500 size only when ImGui has no saved size for this window;
        // after that the user's size is kept within the 500x400 to 900x750 limits.
        this.SizeCondition = ImGuiCond.FirstUseEver;

        this.executor.OnStateChanged += () => { };
    }

    /// <summary>
    /// Any running playback is stopped before the new recipe is loaded, so it starts from the
    /// executor's stopped state.
    /// </summary>
    public void SetRecipe(Recipe recipe)
    {
        executor.Stop();
        executor.LoadRecipe(recipe);
    }

    public void Dispose() { }

    public override void Draw()
    {
        // The using scope pops the theme when Draw returns, including the early return below.
        using var themeScope = ThemeApplier.PushTheme(configuration.SelectedTheme);

        var recipe = executor.CurrentRecipe;
        if (recipe == null)
        {
            ImGui.TextDisabled("No recipe currently selected.");
            return;
        }

        iconRenderer.DrawDrinkIcon(recipe, new Vector2(64, 64));
        ImGui.SameLine();
        ImGui.BeginGroup();
        ImGui.TextColored(ImGuiColors.DalamudOrange, recipe.Name);
        // N0 prints group separators and no decimals, so 5000 shows as 5,000 in an English
        // culture.
        ImGui.TextDisabled($"({recipe.Category}) — Price: {recipe.PriceGil:N0} Gil");
        ImGui.EndGroup();

        ImGui.Separator();
        DrawPlaybackControlPanel();
        ImGui.Separator();
        DrawTimerProgressBar();
        ImGui.Separator();

        DrawStepList(recipe);
    }

    private void DrawPlaybackControlPanel()
    {
        bool autoMode = configuration.IsAutomaticMode;
        // Checkbox returns true only on the frame the user clicks it, so the configuration and
        // executor are updated and saved once per toggle.
        if (ImGui.Checkbox("Automatic Mode (<wait.X> Timers)", ref autoMode))
        {
            configuration.IsAutomaticMode = autoMode;
            executor.IsAutomaticMode = autoMode;
            configuration.Save();
        }

        ImGui.SameLine(0, 20);

        // The branch follows the executor's flag, which the checkbox above keeps equal to the
        // configuration.
        if (executor.IsAutomaticMode)
        {
            if (!executor.IsRunning)
            {
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.6f, 0.2f, 1.0f));
                if (ImGui.Button("Start Auto-Serve", new Vector2(0, 30)))
                {
                    if (executor.CurrentRecipe != null)
                    {
                        executor.StartRecipe(executor.CurrentRecipe, autoMode: true);
                    }
                }
                // Each PushStyleColor is popped in the same branch whether or not the button was
                // clicked, keeping the ImGui style stack balanced.
                ImGui.PopStyleColor();
            }
            else
            {
                if (executor.IsPaused)
                {
                    if (ImGui.Button("Resume", new Vector2(0, 30)))
                    {
                        executor.Resume();
                    }
                }
                else
                {
                    if (ImGui.Button("Pause", new Vector2(0, 30)))
                    {
                        executor.Pause();
                    }
                }
                ImGui.SameLine();
                if (ImGui.Button("Next Step", new Vector2(0, 30)))
                {
                    executor.StepNext();
                }
                ImGui.SameLine();
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.6f, 0.2f, 0.2f, 1.0f));
                if (ImGui.Button("Stop", new Vector2(0, 30)))
                {
                    executor.Stop();
                }
                ImGui.PopStyleColor();
            }
        }
        else
        {
            // Manual mode panel
            ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.5f, 0.8f, 1.0f));
            if (ImGui.Button("Next Step", new Vector2(0, 30)))
            {
                executor.StepNext();
            }
            ImGui.PopStyleColor();
            ImGui.SameLine();
            if (ImGui.Button("Reset", new Vector2(0, 30)))
            {
                // In manual mode, Reset is a Stop call on the executor.
                executor.Stop();
            }
        }
    }

    private void DrawTimerProgressBar()
    {
        var recipe = executor.CurrentRecipe;
        if (recipe == null) return;

        float barHeight = 26f;

        // A finished recipe takes priority over both the manual and the automatic display.
        if (executor.JustCompleted)
        {
            ImGui.ProgressBar(0f, new Vector2(-1, barHeight), "Drink Served! — Recipe complete. Next step is #1");
            return;
        }

        if (!executor.IsAutomaticMode)
        {
            if (executor.RemainingStepDelay > 0.0f && executor.CurrentStepIndex >= 0)
            {
                // The 0.05-second floor keeps the division finite; with a total of 5s and 2s
                // remaining, the fraction is 1 - 2/5 = 0.6.
                float totalDelay = Math.Max(0.05f, executor.ManualTimerTotalDelay);
                float fraction = Math.Clamp(1.0f - (executor.RemainingStepDelay / totalDelay), 0f, 1f);
                string label = $"⏱ Step #{executor.CurrentStepIndex + 1}/{recipe.Steps.Count} — Recommended wait: {executor.RemainingStepDelay:F1}s remaining";

                ImGui.PushStyleColor(ImGuiCol.PlotHistogram, new Vector4(0.85f, 0.55f, 0.15f, 1.0f));
                ImGui.ProgressBar(fraction, new Vector2(-1, barHeight), label);
                ImGui.PopStyleColor();
            }
            else
            {
                string label = executor.CurrentStepIndex >= 0
                    ? $"Manual Mode — Step #{executor.CurrentStepIndex + 1}/{recipe.Steps.Count} (Ready for next step)"
                    : "Manual Mode — Ready (Next step is #1)";
                // Without a countdown, the bar shows steps done out of the total: index 1 of 4
                // steps fills (1+1)/4 = 0.5.
                ImGui.ProgressBar(executor.CurrentStepIndex >= 0 ? (float)(executor.CurrentStepIndex + 1) / recipe.Steps.Count : 0f, new Vector2(-1, barHeight), label);
            }
            return;
        }

        // This guard keeps the Steps lookup below in range whenever playback is idle or the index
        // is out of bounds.
        if (!executor.IsRunning || executor.CurrentStepIndex < 0 || executor.CurrentStepIndex >= recipe.Steps.Count)
        {
            ImGui.ProgressBar(0f, new Vector2(-1, barHeight), "Idle — Ready to execute (Next step is #1)");
            return;
        }

        var currentStep = recipe.Steps[executor.CurrentStepIndex];
        // The step's total time follows the same rule as the step list: the configured chained
        // delay for chained or settings-delay steps, otherwise the step's own delay. For a 7s step
        // with 1.75s left, the fill is 1 - 1.75/7 = 0.75.
        float totalTime = Math.Max(0.05f, currentStep.IsChained || currentStep.UseSettingsDelay ? configuration.ChainedStepDelaySeconds : currentStep.DelaySeconds);
        float remaining = executor.RemainingStepDelay;
        float fractionCompleted = Math.Clamp(1.0f - (remaining / totalTime), 0f, 1f);

        // While paused, the label drops the remaining time and shows only the position.
        string autoLabel = executor.IsPaused
            ? $"PAUSED — Step {executor.CurrentStepIndex + 1}/{recipe.Steps.Count}"
            : $"Step {executor.CurrentStepIndex + 1}/{recipe.Steps.Count} ({remaining:F1}s remaining)";

        ImGui.ProgressBar(fractionCompleted, new Vector2(-1, barHeight), autoLabel);
    }

    private void DrawStepList(Recipe recipe)
    {
        // Subtracting 10 leaves a small margin under the bordered child region.
        float remainingHeight = ImGui.GetContentRegionAvail().Y - 10f;

        if (ImGui.BeginChild("ViewerStepsChild", new Vector2(0, remainingHeight), true))
        {
            float buttonHeight = ImGui.GetFrameHeight();

            for (int i = 0; i < recipe.Steps.Count; i++)
            {
                var step = recipe.Steps[i];
                float effectiveDelay = step.IsChained || step.UseSettingsDelay ? configuration.ChainedStepDelaySeconds : step.DelaySeconds;

                // Pushing the index into the ID stack gives every identically labelled Run button
                // its own ImGui ID, so a click reaches the right step.
                ImGui.PushID($"StepView_{i}");

                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.5f, 0.2f, 1.0f));
                ImGui.PushStyleVar(ImGuiStyleVar.FramePadding, new Vector2(4, 1));
                if (ImGui.Button("Run", new Vector2(32, buttonHeight)))
                {
                    executor.TriggerStep(i);
                }
                ImGui.PopStyleVar();
                ImGui.PopStyleColor();
                if (ImGui.IsItemHovered()) ImGui.SetTooltip("Trigger this step immediately without delay");

                ImGui.SameLine();

                // The branches are tried in order: a live countdown badge, the current step while
                // running, completed steps, then pending steps. For example, in manual mode at
                // index 2 with no countdown, steps #1 to #3 show as Done.
                if (i == executor.CurrentStepIndex && executor.RemainingStepDelay > 0.0f)
                {
                    ImGui.TextColored(ImGuiColors.DalamudYellow, $"> #{i + 1}: {step.Command}");
                    ImGui.SameLine(0, 8);

                    ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.75f, 0.45f, 0.1f, 1.0f));
                    ImGui.PushStyleVar(ImGuiStyleVar.FramePadding, new Vector2(6, 1));
                    // The click result is ignored, so the button only serves as a coloured badge;
                    // the text after ## is not displayed.
                    ImGui.Button($"⏱ {executor.RemainingStepDelay:F1}s##TimerBadge_{i}", new Vector2(0, buttonHeight));
                    ImGui.PopStyleVar();
                    ImGui.PopStyleColor();
                }
                else if (i == executor.CurrentStepIndex && executor.IsRunning)
                {
                    ImGui.TextColored(ImGuiColors.DalamudYellow, $"> #{i + 1}: {step.Command} (Wait: {effectiveDelay:F1}s)");
                }
                else if (i <= executor.CurrentStepIndex && executor.CurrentStepIndex >= 0)
                {
                    ImGui.TextColored(ImGuiColors.HealerGreen, $"[Done] #{i + 1}: {step.Command}");
                }
                else
                {
                    ImGui.TextUnformatted($"  #{i + 1}: {step.Command} (Wait: {effectiveDelay:F1}s)");
                }

                ImGui.PopID();
            }
        }
        // EndChild sits outside the if because ImGui needs it after every BeginChild, whether or
        // not the child is visible.
        ImGui.EndChild();
    }
}
