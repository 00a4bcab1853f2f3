/*
 * Sets up a Dalamud plugin that builds the shared Configuration, the macro executor, the icon
 * renderer and five windows, and links them to each other through callbacks. The constructor loads
 * the saved configuration, creates the services, creates the windows that use them, registers
 * every window with one WindowSystem, adds two chat commands, and hooks the UiBuilder draw and
 * open events. Each frame, DrawUI and then DrawFileDialog run. Dispose undoes this setup: it
 * unhooks the events first, then removes and disposes the windows, and last removes the command
 * handlers.
 */
using System;
using Dalamud.Game.Command;
using Dalamud.Interface.ImGuiFileDialog;
using Dalamud.Interface.Windowing;
using Dalamud.IoC;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;
using BartenderHelper.Models;
using BartenderHelper.Services;
using BartenderHelper.Windows;

namespace BartenderHelper;

public sealed class Plugin : IDalamudPlugin, IDisposable
{
    private const string CommandName = "/bartender";
    private const string ShortCommandName = "/bth";

    public string Name => "BartenderHelper";

    /// <summary>
    /// Dalamud fills these static [PluginService] properties before the constructor runs, which is
    /// why the constructor can use them straight away. The null! initialisers only silence nullable
    /// warnings.
    /// </summary>
    [PluginService] internal static IDalamudPluginInterface PluginInterface { get; private set; } = null!;
    [PluginService] internal static ICommandManager CommandManager { get; private set; } = null!;
    [PluginService] internal static IFramework Framework { get; private set; } = null!;
    [PluginService] internal static IPluginLog Log { get; private set; } = null!;
    [PluginService] internal static ITextureProvider TextureProvider { get; private set; } = null!;

    public Configuration Configuration { get; init; }
    public MacroExecutor MacroExecutor { get; init; }
    public DrinkIconRenderer IconRenderer { get; init; }

    public MainWindow MainWindow { get; init; }
    public RecipeEditorWindow RecipeEditorWindow { get; init; }
    public RecipeViewerWindow RecipeViewerWindow { get; init; }
    public ConfigWindow ConfigWindow { get; init; }
    public PackageSharingWindow PackageSharingWindow { get; init; }

    /// <summary>
    /// The same dialog manager is passed to PackageSharingWindow and drawn every frame by
    /// DrawFileDialog, so dialogs that window opens appear here.
    /// </summary>
    public FileDialogManager FileDialogManager { get; } = new FileDialogManager();
    public WindowSystem WindowSystem { get; init; } = new WindowSystem("BartenderHelper");

    public Plugin()
    {
        // If no saved config exists, or it is not a Configuration, a fresh default is used
        // instead. Initialize is called on both paths.
        Configuration = PluginInterface.GetPluginConfig() as Configuration ?? new Configuration();
        Configuration.Initialize(PluginInterface);

        MacroExecutor = new MacroExecutor(Configuration, Framework);
        IconRenderer = new DrinkIconRenderer(TextureProvider);

        RecipeEditorWindow = new RecipeEditorWindow(Configuration, IconRenderer);
        RecipeViewerWindow = new RecipeViewerWindow(Configuration, MacroExecutor, IconRenderer);
        PackageSharingWindow = new PackageSharingWindow(Configuration, FileDialogManager);
        // The lambda reads the PackageSharingWindow property when it is invoked, not when it is
        // created.
        ConfigWindow = new ConfigWindow(Configuration, () =>
        {
            PackageSharingWindow.IsOpen = !PackageSharingWindow.IsOpen;
        });
        // The edit and view callbacks load the recipe and then force the window open rather than
        // toggling it. Picking another recipe while the window is open therefore swaps its content
        // instead of closing it. The last two callbacks toggle the config and package windows.
        MainWindow = new MainWindow(
            Configuration,
            MacroExecutor,
            IconRenderer,
            (Recipe recipe) =>
            {
                RecipeEditorWindow.SetRecipe(recipe);
                RecipeEditorWindow.IsOpen = true;
            },
            (Recipe recipe) =>
            {
                RecipeViewerWindow.SetRecipe(recipe);
                RecipeViewerWindow.IsOpen = true;
            },
            () =>
            {
                ConfigWindow.IsOpen = !ConfigWindow.IsOpen;
            },
            () =>
            {
                PackageSharingWindow.IsOpen = !PackageSharingWindow.IsOpen;
            });

        // Only windows added here are drawn by WindowSystem.Draw. A window created but not added
        // would never show.
        WindowSystem.AddWindow(MainWindow);
        WindowSystem.AddWindow(RecipeEditorWindow);
        WindowSystem.AddWindow(RecipeViewerWindow);
        WindowSystem.AddWindow(ConfigWindow);
        WindowSystem.AddWindow(PackageSharingWindow);

        // Both command names go to the same OnCommand handler, so they behave identically.
        CommandManager.AddHandler(CommandName, new CommandInfo(OnCommand)
        {
            HelpMessage = "Open the BartenderHelper main menu and drink recipe gallery (/bartender share to open package manager)."
        });
        CommandManager.AddHandler(ShortCommandName, new CommandInfo(OnCommand)
        {
            HelpMessage = "Open the BartenderHelper main menu and drink recipe gallery (/bth share to open package manager)."
        });

        // Multicast delegates run in subscription order, so each frame the windows are drawn
        // before the file dialog.
        PluginInterface.UiBuilder.Draw += DrawUI;
        PluginInterface.UiBuilder.Draw += DrawFileDialog;
        PluginInterface.UiBuilder.OpenConfigUi += ToggleConfigUI;
        PluginInterface.UiBuilder.OpenMainUi += ToggleMainUI;
    }

    public void Dispose()
    {
        // Handlers are unhooked first so that no draw or open callback reaches a window after it
        // has been disposed.
        PluginInterface.UiBuilder.Draw -= DrawFileDialog;
        PluginInterface.UiBuilder.Draw -= DrawUI;
        PluginInterface.UiBuilder.OpenConfigUi -= ToggleConfigUI;
        PluginInterface.UiBuilder.OpenMainUi -= ToggleMainUI;

        // Windows are removed from the WindowSystem before they are disposed, so WindowSystem.Draw
        // cannot touch a disposed window.
        WindowSystem.RemoveAllWindows();

        MainWindow.Dispose();
        RecipeEditorWindow.Dispose();
        RecipeViewerWindow.Dispose();
        ConfigWindow.Dispose();
        PackageSharingWindow.Dispose();
        MacroExecutor.Dispose();

        CommandManager.RemoveHandler(CommandName);
        CommandManager.RemoveHandler(ShortCommandName);
    }

    /// <summary>
    /// The whole argument string is compared, ignoring case. "config" toggles settings, and
    /// "share", "packages" or "package" toggle the package manager. Anything else, including an
    /// empty string, toggles the main window.
    /// </summary>
    private void OnCommand(string command, string args)
    {
        if (args.Equals("config", StringComparison.OrdinalIgnoreCase))
        {
            ConfigWindow.IsOpen = !ConfigWindow.IsOpen;
            return;
        }

        if (args.Equals("share", StringComparison.OrdinalIgnoreCase)
            || args.Equals("packages", StringComparison.OrdinalIgnoreCase)
            || args.Equals("package", StringComparison.OrdinalIgnoreCase))
        {
            PackageSharingWindow.IsOpen = !PackageSharingWindow.IsOpen;
            return;
        }

        MainWindow.IsOpen = !MainWindow.IsOpen;
    }

    private void DrawUI() => WindowSystem.Draw();

    private void DrawFileDialog() => FileDialogManager.Draw();

    private void ToggleConfigUI() => ConfigWindow.IsOpen = !ConfigWindow.IsOpen;

    private void ToggleMainUI() => MainWindow.IsOpen = !MainWindow.IsOpen;
}
