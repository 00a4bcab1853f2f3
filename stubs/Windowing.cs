// Stand-in for the plugin framework's windowing: windows with a title, size and title-bar buttons,
// drawn in order by a window system, and the file dialog manager. Each is drawn through the ImGui
// stand-in, so it shows on the host's text screen and takes the host's input.
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace Dalamud.Interface.Windowing
{
    public struct WindowSizeConstraints
    {
        public Vector2 MinimumSize { get; set; }

        public Vector2 MaximumSize { get; set; }
    }

    public class TitleBarButton
    {
        public FontAwesomeIcon Icon { get; set; }

        public Vector2 IconOffset { get; set; }

        public Action<ImGuiMouseButton>? Click { get; set; }

        public Action? ShowTooltip { get; set; }
    }

    public abstract class Window
    {
        protected Window(string name, ImGuiWindowFlags flags = ImGuiWindowFlags.None, bool forceMainWindow = false)
        {
            WindowName = name;
            Flags = flags;
        }

        public string WindowName { get; set; }

        public ImGuiWindowFlags Flags { get; set; }

        public bool IsOpen { get; set; }

        public Vector2? Size { get; set; }

        public ImGuiCond SizeCondition { get; set; }

        public WindowSizeConstraints? SizeConstraints { get; set; }

        public List<TitleBarButton> TitleBarButtons { get; set; } = new();

        public abstract void Draw();

        /// <summary>Draws the window between Begin and End; its close button sets IsOpen false.</summary>
        internal void DrawWindow()
        {
            var open = IsOpen;
            var size = Size ?? new Vector2(400, 300);
            if (SizeConstraints is { } limits)
            {
                size = Vector2.Clamp(size, limits.MinimumSize, Vector2.Max(limits.MinimumSize, limits.MaximumSize));
            }

            ImGui.Begin(WindowName, ref open, size, Flags);
            foreach (var button in TitleBarButtons)
            {
                if (ImGui.TitleBarButton(button.Icon.ToString()))
                {
                    button.Click?.Invoke(ImGuiMouseButton.Left);
                }

                if (ImGui.IsItemHovered()) button.ShowTooltip?.Invoke();
            }

            if (ImGui.TitleBarButton("x")) open = false;
            Draw();
            ImGui.End();
            if (!open) IsOpen = false;
        }
    }

    public class WindowSystem
    {
        private readonly List<Window> windows = new();

        public WindowSystem(string? imNamespace = null)
        {
        }

        public void AddWindow(Window window) => windows.Add(window);

        public void RemoveAllWindows() => windows.Clear();

        /// <summary>Draws each open window in the order it was added.</summary>
        public void Draw()
        {
            foreach (var window in windows.ToArray())
            {
                if (window.IsOpen) window.DrawWindow();
            }
        }
    }
}

namespace Dalamud.Interface.ImGuiFileDialog
{
    /// <summary>
    /// Holds the one dialog asked for and draws it as a small window with a path field, OK and
    /// Cancel; OK calls back with (true, path), Cancel with (false, "").
    /// </summary>
    public class FileDialogManager
    {
        private string? title;
        private string path = string.Empty;
        private Action<bool, string>? callback;

        public void SaveFileDialog(string title, string filters, string defaultFileName, string defaultExtension, Action<bool, string> callback)
        {
            Show(title, defaultFileName + defaultExtension, callback);
        }

        public void OpenFileDialog(string title, string filters, Action<bool, string> callback)
        {
            Show(title, string.Empty, callback);
        }

        public void Draw()
        {
            if (title == null || callback == null) return;

            var open = true;
            ImGui.Begin(title + "##FileDialog", ref open, new Vector2(500, 120), ImGuiWindowFlags.None);
            if (ImGui.TitleBarButton("x")) open = false;
            ImGui.InputText("Path", ref path, 260);
            bool ok = ImGui.Button("OK");
            ImGui.SameLine();
            bool cancel = ImGui.Button("Cancel") || !open;
            ImGui.End();

            var done = callback;
            if (ok || cancel)
            {
                title = null;
                callback = null;
            }

            if (ok) done(true, path);
            else if (cancel) done(false, string.Empty);
        }

        private void Show(string title, string path, Action<bool, string> callback)
        {
            this.title = title;
            this.path = path;
            this.callback = callback;
        }
    }
}
