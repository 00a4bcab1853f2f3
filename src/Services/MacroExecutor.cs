/*
 * Runs a recipe's steps by sending each step's command to chat and timing the gap before the next
 * step. In automatic mode, StartRecipe sends the first step, and each framework update counts
 * RemainingStepDelay down and calls ExecuteNextStep at zero until the index passes the last step.
 * In manual mode, TriggerStep sends a chosen step, and the same countdown only measures the wait.
 * Finishing a recipe in either mode raises the serve and gil counters and saves. Dispose must be
 * called to detach from the framework update.
 */
using System;
using Dalamud.Plugin.Services;
using BartenderHelper.Models;

namespace BartenderHelper.Services;

public class MacroExecutor
{
    private readonly Configuration configuration;
    private readonly IFramework framework;

    public Recipe? CurrentRecipe { get; private set; } = null;
    /// <summary>
    /// -1 means no step has been sent yet. ExecuteNextStep increments before sending, so from -1
    /// the first step sent is index 0.
    /// </summary>
    public int CurrentStepIndex { get; private set; } = -1;
    public bool IsRunning { get; private set; } = false;
    public bool IsPaused { get; private set; } = false;
    public bool JustCompleted { get; private set; } = false;
    public float RemainingStepDelay { get; private set; } = 0f;
    public bool IsAutomaticMode { get; set; } = true;
    /// <summary>
    /// The starting value of the current countdown, kept beside RemainingStepDelay. Only
    /// TriggerStep sets it.
    /// </summary>
    public float ManualTimerTotalDelay { get; private set; } = 1.0f;

    public event Action? OnStateChanged;

    public MacroExecutor(Configuration configuration, IFramework framework)
    {
        this.configuration = configuration;
        this.framework = framework;
        IsAutomaticMode = configuration.IsAutomaticMode;
        this.framework.Update += OnFrameworkUpdate;
    }

    public void Dispose()
    {
        framework.Update -= OnFrameworkUpdate;
    }

    /// <summary>
    /// Selects a recipe without sending anything or starting a timer.
    /// </summary>
    public void LoadRecipe(Recipe recipe)
    {
        CurrentRecipe = recipe;
        CurrentStepIndex = -1;
        IsRunning = false;
        IsPaused = false;
        JustCompleted = false;
        RemainingStepDelay = 0f;
        OnStateChanged?.Invoke();
    }

    public void StartRecipe(Recipe recipe, bool autoMode = true)
    {
        CurrentRecipe = recipe;
        CurrentStepIndex = -1;
        IsRunning = true;
        IsPaused = false;
        JustCompleted = false;
        IsAutomaticMode = autoMode;
        RemainingStepDelay = 0f;
        ExecuteNextStep();
    }

    /// <summary>
    /// A null recipe or an out-of-range index does nothing. Triggering the last step counts the
    /// drink at once, and IsRunning stays true afterwards, unlike the automatic finish.
    /// </summary>
    public void TriggerStep(int stepIndex)
    {
        if (CurrentRecipe == null || stepIndex < 0 || stepIndex >= CurrentRecipe.Steps.Count) return;

        JustCompleted = false;
        CurrentStepIndex = stepIndex;
        RecipeStep step = CurrentRecipe.Steps[CurrentStepIndex];

        if (!string.IsNullOrWhiteSpace(step.Command))
        {
            try
            {
                ChatSender.SendMessage(step.Command);
            }
            catch (Exception ex)
            {
                // A step that did not go out starts no timer and counts no drink.
                Plugin.Log.Error(ex, "A recipe step could not be sent to chat.");
                return;
            }
        }

        // The same delay rule and 0.05 s floor as ExecuteNextStep apply.
        float delay = step.IsChained || step.UseSettingsDelay ? configuration.ChainedStepDelaySeconds : step.DelaySeconds;
        ManualTimerTotalDelay = Math.Max(0.05f, delay);
        RemainingStepDelay = ManualTimerTotalDelay;

        if (CurrentStepIndex == CurrentRecipe.Steps.Count - 1)
        {
            CurrentRecipe.TimesServed++;
            CurrentRecipe.LifetimeTimesServed++;
            configuration.SessionDrinksServed++;
            configuration.SessionGilEarned += CurrentRecipe.PriceGil;
            configuration.TotalDrinksServed++;
            configuration.TotalGilEarned += CurrentRecipe.PriceGil;
            configuration.Save();
            IsRunning = true;
            IsPaused = false;
            JustCompleted = true;
        }
        else
        {
            IsRunning = true;
            IsPaused = false;
        }

        OnStateChanged?.Invoke();
    }

    public void StepNext()
    {
        if (CurrentRecipe == null || CurrentRecipe.Steps.Count == 0) return;

        // Wraps to step 0 before the first step or after the last; with three steps, index 2 gives
        // 0. The value is used only in manual mode.
        int nextStep = CurrentStepIndex < 0 || CurrentStepIndex >= CurrentRecipe.Steps.Count - 1 ? 0 : CurrentStepIndex + 1;

        if (IsAutomaticMode)
        {
            // When not running, this restarts from the first step. Otherwise it advances at once
            // without waiting for the countdown.
            if (!IsRunning || CurrentStepIndex < 0) StartRecipe(CurrentRecipe, true);
            else ExecuteNextStep();
        }
        else
        {
            TriggerStep(nextStep);
        }
    }

    public void Pause()
    {
        if (IsRunning)
        {
            IsPaused = true;
            OnStateChanged?.Invoke();
        }
    }

    public void Resume()
    {
        if (IsRunning && IsPaused)
        {
            IsPaused = false;
            OnStateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Keeps CurrentRecipe so StepNext can start it again.
    /// </summary>
    public void Stop()
    {
        IsRunning = false;
        IsPaused = false;
        CurrentStepIndex = -1;
        RemainingStepDelay = 0f;
        JustCompleted = false;
        OnStateChanged?.Invoke();
    }

    private void ExecuteNextStep()
    {
        if (CurrentRecipe == null || CurrentRecipe.Steps.Count == 0)
        {
            Stop();
            return;
        }

        // Moving past the last step is how an automatic run finishes, so the drink is counted only
        // after the last step's delay has run out.
        CurrentStepIndex++;

        if (CurrentStepIndex >= CurrentRecipe.Steps.Count)
        {
            CurrentRecipe.TimesServed++;
            CurrentRecipe.LifetimeTimesServed++;
            configuration.SessionDrinksServed++;
            configuration.SessionGilEarned += CurrentRecipe.PriceGil;
            configuration.TotalDrinksServed++;
            configuration.TotalGilEarned += CurrentRecipe.PriceGil;
            configuration.Save();
            IsRunning = false;
            IsPaused = false;
            CurrentStepIndex = -1;
            RemainingStepDelay = 0f;
            JustCompleted = true;
            OnStateChanged?.Invoke();
            return;
        }

        RecipeStep step = CurrentRecipe.Steps[CurrentStepIndex];
        float delay = step.IsChained || step.UseSettingsDelay ? configuration.ChainedStepDelaySeconds : step.DelaySeconds;
        // Chained steps and steps set to use the shared delay take ChainedStepDelaySeconds. The
        // 0.05 s floor matters because the update loop only counts down a positive delay: a
        // DelaySeconds of 0 would otherwise leave the run stuck on this step.
        RemainingStepDelay = Math.Max(0.05f, delay);

        if (!string.IsNullOrWhiteSpace(step.Command))
        {
            try
            {
                ChatSender.SendMessage(step.Command);
            }
            catch (Exception ex)
            {
                // A step that did not go out stops the run, so the drink is not counted served.
                Plugin.Log.Error(ex, "A recipe step could not be sent to chat.");
                Stop();
                return;
            }
        }

        OnStateChanged?.Invoke();
    }

    /// <summary>
    /// Runs on every framework tick. In manual mode, reaching zero only clears the timer and sends
    /// nothing.
    /// </summary>
    private void OnFrameworkUpdate(IFramework framework)
    {
        if (CurrentRecipe == null || CurrentRecipe.Steps.Count == 0) return;

        // While paused, the delay does not count down, so Resume goes on from where it stood.
        if (RemainingStepDelay > 0f && !IsPaused)
        {
            RemainingStepDelay -= (float)framework.UpdateDelta.TotalSeconds;
            if (RemainingStepDelay <= 0f)
            {
                RemainingStepDelay = 0f;
                if (IsAutomaticMode && IsRunning && !IsPaused)
                {
                    ExecuteNextStep();
                }
            }
        }
    }
}
