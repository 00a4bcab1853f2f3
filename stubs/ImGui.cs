// Stand-in for the plugin framework's ImGui bindings: a plain renderer that draws no pixels. Each
// frame it collects what a player would see as a text screen (windows, numbered widgets, images,
// draw-list shapes, popups) and lays items out in a simple fixed model (one row = one line high,
// fixed character width), so every position the plugin reads can be hit again with the mouse. The
// host feeds input between frames through ImGuiHost. Colours are packed as ImGui packs them,
// 0xAABBGGRR (red in the low byte); colour fields and draw-list shapes show them as #RRGGBBAA.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalamud.Bindings.ImGui;

[Flags]
public enum ImGuiWindowFlags
{
    None = 0,
    NoScrollbar = 1 << 3,
    NoScrollWithMouse = 1 << 4,
    AlwaysAutoResize = 1 << 6,
}

public enum ImGuiCond
{
    None = 0,
    FirstUseEver = 4,
    Appearing = 8,
}

/// <summary>
/// Only some of ImGui's colour slots are listed, numbered in sequence from 0, so from FrameBg on
/// the values differ from ImGui's, where BorderShadow follows Border.
/// </summary>
public enum ImGuiCol
{
    Text,
    TextDisabled,
    WindowBg,
    ChildBg,
    PopupBg,
    Border,
    FrameBg,
    FrameBgHovered,
    FrameBgActive,
    TitleBg,
    TitleBgActive,
    ScrollbarBg,
    ScrollbarGrab,
    ScrollbarGrabHovered,
    ScrollbarGrabActive,
    CheckMark,
    Button,
    ButtonHovered,
    ButtonActive,
    Header,
    HeaderHovered,
    HeaderActive,
    Separator,
    SeparatorHovered,
    SeparatorActive,
    Tab,
    TabHovered,
    TabActive,
    PlotHistogram,
}

/// <summary>
/// These take the values 0 to 2, whereas in ImGui Alpha comes first and WindowPadding is not 0.
/// </summary>
public enum ImGuiStyleVar
{
    WindowPadding,
    ChildRounding,
    FramePadding,
}

[Flags]
public enum ImGuiColorEditFlags
{
    None = 0,
    NoInputs = 1 << 5,
    AlphaBar = 1 << 16,
}

[Flags]
public enum ImGuiTableFlags
{
    None = 0,
    Resizable = 1 << 0,
    RowBg = 1 << 6,
    Borders = 0xF << 7,
}

[Flags]
public enum ImGuiTableColumnFlags
{
    None = 0,
    DefaultSort = 1 << 1,
    WidthFixed = 1 << 4,
}

[Flags]
public enum ImGuiHoveredFlags
{
    RootAndChildWindows = 3,
}

[Flags]
public enum ImGuiPopupFlags
{
    MouseButtonRight = 1,
}

public enum ImGuiMouseButton
{
    Left,
}

[Flags]
public enum ImDrawFlags
{
    None = 0,
}

public readonly struct ImFontPtr
{
}

public readonly struct ImGuiViewportPtr
{
    /// <summary>
    /// Always 1600 by 1000 in this stub, while in ImGui the main viewport has the size of the game
    /// window.
    /// </summary>
    public Vector2 Size => ImGui.DisplaySize;
}

public readonly struct ImGuiStylePtr
{
    public Vector2 ItemSpacing => ImGui.ItemSpacing;
}

public unsafe struct ImGuiPayload
{
    public void* Data;
    public int DataSize;
    public bool Delivery;
}

public readonly unsafe struct ImGuiPayloadPtr
{
    public ImGuiPayloadPtr(ImGuiPayload* handle)
    {
        Handle = handle;
    }

    public ImGuiPayload* Handle { get; }

    public void* Data => Handle->Data;

    public int DataSize => Handle->DataSize;

    public bool IsDelivery() => Handle->Delivery;
}

/// <summary>A draw list lists each shape it is given under the item drawn before it.</summary>
public readonly struct ImDrawListPtr
{
    public void AddLine(Vector2 p1, Vector2 p2, uint col, float thickness = 1f) => ImGui.Shape("line", col, p1, p2);

    public void AddRect(Vector2 min, Vector2 max, uint col, float rounding = 0f, ImDrawFlags flags = ImDrawFlags.None, float thickness = 1f) => ImGui.Shape("rect", col, min, max);

    public void AddRectFilled(Vector2 min, Vector2 max, uint col, float rounding = 0f, ImDrawFlags flags = ImDrawFlags.None) => ImGui.Shape("filled rect", col, min, max);

    public void AddTriangle(Vector2 p1, Vector2 p2, Vector2 p3, uint col, float thickness = 1f) => ImGui.Shape("triangle", col, p1, p2, p3);

    public void AddTriangleFilled(Vector2 p1, Vector2 p2, Vector2 p3, uint col) => ImGui.Shape("filled triangle", col, p1, p2, p3);

    public void AddQuadFilled(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, uint col) => ImGui.Shape("filled quad", col, p1, p2, p3, p4);

    /// <summary>
    /// Only the centre and the rounded radius are recorded; segments and thickness are ignored,
    /// while ImGui draws the outline with them.
    /// </summary>
    public void AddCircle(Vector2 center, float radius, uint col, int segments = 0, float thickness = 1f) => ImGui.Shape($"circle r{MathF.Round(radius)}", col, center);

    public void AddImage(nint textureId, Vector2 min, Vector2 max) => ImGui.Shape($"icon {textureId}", null, min, max);

    public void AddText(ImFontPtr font, float fontSize, Vector2 pos, uint col, string text) => ImGui.Shape($"text \"{text}\"", col, pos);
}

/// <summary>The host's side of the ImGui stand-in: frames, the screen they print, and a user's input.</summary>
public static class ImGuiHost
{
    public static string Clipboard { get => ImGui.ClipboardText; set => ImGui.ClipboardText = value; }

    /// <summary>Forgets all state (windows, popups, tabs, input), as a new host would start.</summary>
    public static void Reset() => ImGui.ResetAll();

    public static void NewFrame() => ImGui.NewFrame();

    /// <summary>Ends the frame and returns its screen, with an error line for each stack left unbalanced.</summary>
    public static string EndFrame() => ImGui.EndFrame();

    /// <summary>Clicks the widget the last screen numbered T, or showed with label T; returns why not, or null.</summary>
    public static string? Click(string target) => ImGui.Input(target, "click", null);

    public static string? RightClick(string target) => ImGui.Input(target, "rclick", null);

    public static string? Type(string target, string text) => ImGui.Input(target, "type", text);

    /// <summary>The next frame sets the payload at the source; the frame after delivers it at the target.</summary>
    public static string? Drag(string source, string target) => ImGui.Drag(source, target);

    /// <summary>A left click at a screen point, seen by the next frame.</summary>
    public static void MouseClick(float x, float y) => ImGui.MouseClickAt(new Vector2(x, y));
}

public static unsafe class ImGui
{
    private const float CharWidth = 7f;
    private const float LineHeight = 20f;
    private const float Padding = 8f;
    internal static readonly Vector2 DisplaySize = new(1600, 1000);
    internal static readonly Vector2 ItemSpacing = new(8, 4);

    private static readonly string[] StackNames =
    {
        "style colour", "style var", "id", "window", "child", "group", "popup", "combo", "tab bar", "tab item", "table", "disabled", "font", "text wrap",
    };

    // Kept across frames: window places, open popups, selected tabs, input waiting for a frame.
    private static readonly List<string> WindowOrder = new();
    private static readonly List<string> OpenPopups = new();
    private static readonly HashSet<string> ModalPopups = new();
    private static readonly Dictionary<string, string> SelectedTabs = new();
    private static readonly Dictionary<string, string?> PendingInput = new();
    private static List<WidgetInfo> lastWidgets = new();
    private static string? pendingRightClick;
    private static string? dragSource;
    private static string? dragTarget;
    private static ImGuiPayload* payload;
    private static string? payloadType;
    private static bool payloadSet;
    private static int payloadFrame;
    private static int frameNumber;
    private static bool deliveredThisFrame;
    private static bool pendingMouseClick;
    private static Vector2 mousePos = new(-1, -1);
    // Windows and popups in the order drawn, this frame's and the last one's; a modal covers the screen.
    private static List<(string Root, bool Popup, Vector2 Min, Vector2 Max)> layers = new();
    private static List<(string Root, bool Popup, Vector2 Min, Vector2 Max)> lastLayers = new();
    internal static string ClipboardText = string.Empty;

    // One frame's state.
    private static readonly Dictionary<string, int> Stacks = new();
    private static readonly List<string> Errors = new();
    private static readonly List<Row> Rows = new();
    private static readonly List<string> IdStack = new();
    private static readonly Stack<Frame> Frames = new();
    private static readonly Stack<string> DrawnPopups = new();
    private static readonly Stack<TabBar> TabBars = new();
    private static List<WidgetInfo> widgets = new();
    private static Row? currentRow;
    private static string? lastItemId;
    private static string? placingWidget;
    private static Vector2 lastItemMin;
    private static Vector2 lastItemMax;
    private static float? nextItemWidth;
    private static Vector2? nextWindowPos;
    private static Vector2 nextWindowPivot;
    private static int disabledDepth;
    private static bool mouseClicked;

    private static Frame Cur => Frames.Peek();

    public static ImGuiStylePtr GetStyle() => default;

    public static ImGuiViewportPtr GetMainViewport() => default;

    public static Vector2 GetCenter(ImGuiViewportPtr viewport) => viewport.Size / 2f;

    public static void SetNextWindowPos(Vector2 pos, ImGuiCond cond = ImGuiCond.None, Vector2 pivot = default)
    {
        nextWindowPos = pos;
        nextWindowPivot = pivot;
    }

    public static void SetNextItemWidth(float width) => nextItemWidth = width;

    /// <summary>
    /// Text line height and frame height are both 20 here, while in ImGui the frame height adds
    /// twice the vertical frame padding to the font size.
    /// </summary>
    public static float GetTextLineHeight() => LineHeight;

    public static float GetFrameHeight() => LineHeight;

    public static float GetFontSize() => LineHeight;

    /// <summary>
    /// Always 0 in this stub, unlike ImGui, which returns the window's current scroll offset.
    /// </summary>
    public static float GetScrollY() => 0f;

    public static Vector2 GetWindowPos() => Cur.Pos;

    public static float GetWindowWidth() => Cur.Size.X;

    public static float GetWindowHeight() => Cur.Size.Y;

    public static float GetCursorPosX() => Cur.Cursor.X;

    public static float GetCursorPosY() => Cur.Cursor.Y;

    public static void SetCursorPosY(float y) => Cur.Cursor.Y = y;

    public static Vector2 GetCursorScreenPos() => Cur.Pos + Cur.Cursor;

    public static Vector2 GetContentRegionAvail() => Cur.Size - new Vector2(Padding) - Cur.Cursor;

    /// <summary>
    /// Every character counts as 7 wide, and wrapping divides the width evenly instead of breaking
    /// at words as ImGui does; e.g. 30 characters at wrapWidth 100 give 210 wide, so 3 lines of 20.
    /// </summary>
    public static Vector2 CalcTextSize(string text, bool hideTextAfterDoubleHash = false, float wrapWidth = -1f)
    {
        if (hideTextAfterDoubleHash) text = Visible(text);
        float width = text.Length * CharWidth;
        if (wrapWidth > 0f && width > wrapWidth)
        {
            return new Vector2(wrapWidth, MathF.Ceiling(width / wrapWidth) * LineHeight);
        }

        return new Vector2(width, LineHeight);
    }

    public static uint ColorConvertFloat4ToU32(Vector4 color)
    {
        static uint Channel(float v) => (uint)Math.Clamp(MathF.Round(v * 255f), 0f, 255f);
        return (Channel(color.W) << 24) | (Channel(color.Z) << 16) | (Channel(color.Y) << 8) | Channel(color.X);
    }

    public static Vector4 ColorConvertU32ToFloat4(uint color)
    {
        return new Vector4(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF, (color >> 24) & 0xFF) / 255f;
    }

    public static void SetClipboardText(string text) => ClipboardText = text;

    public static string GetClipboardText() => ClipboardText;

    /// <summary>
    /// The colour is ignored and only the push is counted, while ImGui changes the colour of the
    /// items drawn next.
    /// </summary>
    public static void PushStyleColor(ImGuiCol idx, Vector4 col) => Push("style colour");

    public static void PopStyleColor(int count = 1) => Pop("style colour", count);

    public static void PushStyleVar(ImGuiStyleVar idx, float value) => Push("style var");

    public static void PushStyleVar(ImGuiStyleVar idx, Vector2 value) => Push("style var");

    public static void PopStyleVar(int count = 1) => Pop("style var", count);

    /// <summary>
    /// Only counted here; text is never wrapped at the given position, unlike in ImGui.
    /// </summary>
    public static void PushTextWrapPos(float wrapLocalPosX = 0f) => Push("text wrap");

    public static void PopTextWrapPos() => Pop("text wrap");

    public static void PushFont(ImFontPtr font) => Push("font");

    public static void PopFont() => Pop("font");

    public static void PushID(string id)
    {
        Push("id");
        IdStack.Add(id);
    }

    public static void PopID()
    {
        if (Pop("id")) IdStack.RemoveAt(IdStack.Count - 1);
    }

    public static void BeginDisabled(bool disabled = true)
    {
        Push("disabled");
        if (disabled) disabledDepth++;
    }

    public static void EndDisabled()
    {
        if (Pop("disabled") && disabledDepth > 0) disabledDepth--;
    }

    /// <summary>
    /// An empty body: the scale is ignored, whereas ImGui scales the window's font.
    /// </summary>
    public static void SetWindowFontScale(float scale)
    {
    }

    /// <summary>
    /// Does nothing here, while ImGui moves the cursor down by the frame padding so that text lines
    /// up with framed widgets.
    /// </summary>
    public static void AlignTextToFramePadding()
    {
    }

    public static void SameLine(float offsetFromStartX = 0f, float spacing = -1f)
    {
        var f = Cur;
        float x = offsetFromStartX != 0f ? f.ColumnX + offsetFromStartX : f.PrevPos.X + f.PrevSize.X + (spacing < 0f ? ItemSpacing.X : spacing);
        f.Cursor = new Vector2(x, f.PrevPos.Y);
        f.Join = true;
    }

    public static void Spacing() => AddItem(null, 0f, 0f, isItem: false);

    public static void Separator() => AddItem("────", Cur.Size.X - 2 * Padding, 1f);

    /// <summary>
    /// The item is always one line high, ignoring size.Y, which ImGui uses as the dummy's height.
    /// </summary>
    public static void Dummy(Vector2 size) => AddItem(string.Empty, size.X, LineHeight);

    public static void Text(string text) => TextUnformatted(text);

    public static void TextUnformatted(string text) => AddItem(text, CalcTextSize(text).X, LineHeight);

    /// <summary>
    /// The colour is dropped, and disabled text below looks the same as plain text.
    /// </summary>
    public static void TextColored(Vector4 col, string text) => TextUnformatted(text);

    public static void TextDisabled(string text) => TextUnformatted(text);

    public static void SetTooltip(string text) => Note("tooltip: " + text);

    /// <summary>
    /// The image is placed one line high whatever size.Y is, unlike ImGui, which uses the full
    /// size.
    /// </summary>
    public static void Image(nint textureId, Vector2 size) => AddItem($"[icon {textureId} {size.X:0}x{size.Y:0}]", size.X, LineHeight);

    public static void ProgressBar(float fraction, Vector2 size, string overlay)
    {
        int filled = (int)MathF.Round(Math.Clamp(fraction, 0f, 1f) * 10f);
        AddItem($"[{new string('#', filled)}{new string('-', 10 - filled)}] {fraction.ToString("0.00", CultureInfo.InvariantCulture)} {overlay}", Width(size.X, 200f), LineHeight);
    }

    public static bool Button(string label, Vector2 size = default)
    {
        var id = Widget(label, "button");
        AddItem(Boxed(label, string.Empty), Width(size.X, CalcTextSize(Visible(label)).X + 2 * Padding), LineHeight);
        return TakeInput(id, out _);
    }

    /// <summary>
    /// Same as Button here; ImGui draws a small button with less frame padding.
    /// </summary>
    public static bool SmallButton(string label) => Button(label);

    public static bool Checkbox(string label, ref bool value)
    {
        var id = Widget(label, "checkbox");
        bool clicked = TakeInput(id, out _);
        if (clicked) value = !value;
        AddItem(Boxed(label, value ? "x" : " ", true), CalcTextSize(Visible(label)).X + 3 * Padding, LineHeight);
        return clicked;
    }

    public static bool RadioButton(string label, bool active)
    {
        var id = Widget(label, "radio");
        bool clicked = TakeInput(id, out _);
        AddItem(Boxed(label, active ? "(*)" : "( )", true), CalcTextSize(Visible(label)).X + 3 * Padding, LineHeight);
        return clicked;
    }

    public static bool RadioButton(string label, ref int value, int buttonValue)
    {
        var id = Widget(label, "radio");
        bool clicked = TakeInput(id, out _);
        if (clicked) value = buttonValue;
        AddItem(Boxed(label, value == buttonValue ? "(*)" : "( )", true), CalcTextSize(Visible(label)).X + 3 * Padding, LineHeight);
        return clicked;
    }

    public static bool Selectable(string label, bool selected = false) => MenuEntry(label, selected);

    public static bool MenuItem(string label) => MenuEntry(label, false);

    public static bool InputText(string label, ref string value, int maxLength) => Field(label, null, ref value, maxLength);

    public static bool InputTextWithHint(string label, string hint, ref string value, int maxLength) => Field(label, hint, ref value, maxLength);

    public static bool InputTextMultiline(string label, ref string value, int maxLength, Vector2 size) => Field(label, null, ref value, maxLength);

    public static bool InputInt(string label, ref int value, int step = 1, int stepFast = 100)
    {
        var id = Widget(label, "field");
        bool changed = false;
        if (TakeInput(id, out var typed) && int.TryParse(typed, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
        {
            value = number;
            changed = true;
        }

        AddField(label, null, value.ToString(CultureInfo.InvariantCulture));
        return changed;
    }

    public static bool InputFloat(string label, ref float value, float step = 0f, float stepFast = 0f, string format = "%.3f")
    {
        var id = Widget(label, "field");
        bool changed = false;
        if (TakeInput(id, out var typed) && float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            value = number;
            changed = true;
        }

        float shown = value;
        AddField(label, null, Regex.Replace(format, @"%\.(\d)f", m => shown.ToString("F" + m.Groups[1].Value, CultureInfo.InvariantCulture)));
        return changed;
    }

    /// <summary>Shows and takes the colour as #RRGGBBAA.</summary>
    public static bool ColorEdit4(string label, ref Vector4 color, ImGuiColorEditFlags flags = ImGuiColorEditFlags.None)
    {
        var id = Widget(label, "field");
        var hex = TakeInput(id, out var typed) ? typed!.TrimStart('#') : string.Empty;
        bool changed = uint.TryParse(hex.Length == 6 ? hex + "FF" : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var packed);
        if (changed) color = ColorConvertU32ToFloat4(BinaryPrimitives.ReverseEndianness(packed));
        AddField(label, null, $"#{BinaryPrimitives.ReverseEndianness(ColorConvertFloat4ToU32(color)):X8}");
        return changed;
    }

    public static bool BeginCombo(string label, string previewValue)
    {
        var id = Widget(label, "combo");
        var popupId = id + "/##Combo";
        widgets[^1].Popup = popupId;
        if (Visible(label).Length == 0) widgets[^1].Label = previewValue;
        bool open = OpenPopups.Contains(popupId);
        var shown = Visible(label).Length > 0 ? $"{Visible(label)}: {previewValue}" : previewValue;
        AddItem($"[{widgets.Count}] {shown} {(open ? "^" : "v")}", nextItemWidth ?? 200f, LineHeight);
        nextItemWidth = null;
        if (!open) return false;
        BeginPopupFrame(popupId, "combo", null, lastItemMin + new Vector2(0, LineHeight), new Vector2(lastItemMax.X - lastItemMin.X, 300));
        return true;
    }

    public static void EndCombo() => EndPopupFrame("combo");

    public static void OpenPopup(string strId)
    {
        var id = IdOf(strId);
        if (!OpenPopups.Contains(id)) OpenPopups.Add(id);
    }

    /// <summary>
    /// Always sized 420 by 200 and the flags are ignored, while ImGui can size the modal to its
    /// contents, e.g. with AlwaysAutoResize.
    /// </summary>
    public static bool BeginPopupModal(string name, ref bool open, ImGuiWindowFlags flags = ImGuiWindowFlags.None)
    {
        var id = IdOf(name);
        if (!OpenPopups.Contains(id)) return false;
        ModalPopups.Add(id);
        var size = new Vector2(420, 200);
        var pos = (nextWindowPos ?? DisplaySize / 2f) - nextWindowPivot * size;
        nextWindowPos = null;
        BeginPopupFrame(id, "popup", $"-- {Visible(name)} --", pos, size);
        var closeId = Widget("x##Close", "button", inline: true);
        currentRow!.Text.Append($" [{widgets.Count} x]");
        if (!TakeInput(closeId, out _)) return true;
        open = false;
        OpenPopups.Remove(id);
        EndPopupFrame("popup");
        return false;
    }

    public static bool BeginPopupContextItem(string strId, ImGuiPopupFlags flags = ImGuiPopupFlags.MouseButtonRight)
    {
        var id = IdOf(strId);
        if (pendingRightClick != null && pendingRightClick == lastItemId)
        {
            pendingRightClick = null;
            if (!OpenPopups.Contains(id)) OpenPopups.Add(id);
        }

        if (!OpenPopups.Contains(id)) return false;
        BeginPopupFrame(id, "popup", "-- menu --", lastItemMin, new Vector2(220, 200));
        return true;
    }

    public static void EndPopup() => EndPopupFrame("popup");

    public static void CloseCurrentPopup()
    {
        if (DrawnPopups.Count > 0) OpenPopups.Remove(DrawnPopups.Peek());
    }

    /// <summary>
    /// Always returns true, and border and flags are ignored; in ImGui, BeginChild returns false
    /// when the child is not visible.
    /// </summary>
    public static bool BeginChild(string strId, Vector2 size, bool border = false, ImGuiWindowFlags flags = ImGuiWindowFlags.None)
    {
        Push("child");
        var avail = GetContentRegionAvail();
        var childSize = new Vector2(
            size.X > 0f ? size.X : Math.Max(1f, avail.X + size.X),
            size.Y > 0f ? size.Y : Math.Max(1f, avail.Y + size.Y));
        var parent = Cur;
        parent.Join = false;
        Frames.Push(new Frame(GetCursorScreenPos(), childSize, parent.Depth + 1, Padding) { Root = parent.Root });
        IdStack.Add(strId);
        currentRow = null;
        return true;
    }

    public static void EndChild()
    {
        if (!Pop("child") || Frames.Count < 2) return;
        var child = Frames.Pop();
        IdStack.RemoveAt(IdStack.Count - 1);
        AddItem(null, child.Size.X, child.Size.Y);
        currentRow = null;
    }

    public static void BeginGroup()
    {
        Push("group");
        var f = Cur;
        f.Groups.Push(new Group(f.Cursor, f.LineStartX));
        f.LineStartX = f.Cursor.X;
    }

    public static void EndGroup()
    {
        if (!Pop("group")) return;
        var f = Cur;
        var g = f.Groups.Pop();
        f.LineStartX = g.LineStartX;
        f.PrevPos = g.Start;
        f.PrevSize = new Vector2(Math.Max(0f, g.MaxX - g.Start.X), Math.Max(LineHeight, g.MaxY - g.Start.Y));
        f.LineHeightNow = f.PrevSize.Y;
        f.Cursor = new Vector2(f.LineStartX, g.Start.Y + f.PrevSize.Y + ItemSpacing.Y);
        lastItemMin = f.Pos + g.Start;
        lastItemMax = lastItemMin + f.PrevSize;
        f.Join = false;
        if (f.Groups.TryPeek(out var outer)) outer.Grow(g.MaxX, g.MaxY);
    }

    public static void Columns(int count = 1, string? id = null, bool border = true)
    {
        var f = Cur;
        if (count > 1)
        {
            f.ColumnsStartY = f.Cursor.Y;
            f.ColumnsMaxY = f.Cursor.Y;
            f.FirstColumnWidth = (f.Size.X - 2 * Padding) / count;
            return;
        }

        f.Cursor = new Vector2(Padding, Math.Max(f.ColumnsMaxY, f.Cursor.Y));
        f.LineStartX = Padding;
        f.ColumnX = 0f;
        currentRow = null;
    }

    /// <summary>
    /// Only column 0's width is kept; other indices are ignored, whereas ImGui sets any column.
    /// </summary>
    public static void SetColumnWidth(int columnIndex, float width)
    {
        if (columnIndex == 0) Cur.FirstColumnWidth = width;
    }

    /// <summary>
    /// Always moves to the column at FirstColumnWidth, so a third column overlaps the second, while
    /// ImGui steps through every column and wraps to a new row after the last.
    /// </summary>
    public static void NextColumn()
    {
        var f = Cur;
        f.ColumnsMaxY = Math.Max(f.ColumnsMaxY, f.Cursor.Y);
        f.ColumnX = f.FirstColumnWidth;
        f.LineStartX = Padding + f.ColumnX;
        f.Cursor = new Vector2(f.LineStartX, f.ColumnsStartY);
        f.Join = false;
        currentRow = null;
    }

    public static bool BeginTabBar(string strId)
    {
        Push("tab bar");
        var id = IdOf(strId);
        AddItem(string.Empty, GetContentRegionAvail().X, LineHeight);
        TabBars.Push(new TabBar(id, currentRow!));
        return true;
    }

    public static bool BeginTabItem(string label)
    {
        var bar = TabBars.Peek();
        var id = Widget(bar.Id + "/" + IdPart(label), "tab", rawId: true, inline: true);
        widgets[^1].Label = Visible(label);
        widgets[^1].Parent = bar.Id;
        bar.First ??= id;
        if (!SelectedTabs.ContainsKey(bar.Id)) SelectedTabs[bar.Id] = id;
        bool selected = SelectedTabs[bar.Id] == id;
        bar.Header.Text.Append(bar.Header.Text.Length > 0 ? " " : string.Empty)
            .Append(selected ? $"[{widgets.Count} *{Visible(label)}*]" : $"[{widgets.Count} {Visible(label)}]");
        bar.AnySelected |= selected;
        if (selected) Push("tab item");
        return selected;
    }

    public static void EndTabItem() => Pop("tab item");

    public static void EndTabBar()
    {
        if (!Pop("tab bar")) return;
        var bar = TabBars.Pop();
        if (!bar.AnySelected && bar.First != null) SelectedTabs[bar.Id] = bar.First;
    }

    /// <summary>
    /// Always returns true and divides the width equally, ignoring flags and the column widths set
    /// up; ImGui returns false for a table that is not visible.
    /// </summary>
    public static bool BeginTable(string strId, int columns, ImGuiTableFlags flags = ImGuiTableFlags.None)
    {
        Push("table");
        var f = Cur;
        f.Table = new Table(f.Cursor.X, GetContentRegionAvail().X / Math.Max(1, columns));
        return true;
    }

    public static void TableSetupColumn(string label, ImGuiTableColumnFlags flags = ImGuiTableColumnFlags.None, float initWidthOrWeight = 0f)
    {
        Cur.Table?.Headers.Add(label);
    }

    public static void TableHeadersRow()
    {
        var table = Cur.Table;
        if (table != null) AddItem(string.Join(" | ", table.Headers), GetContentRegionAvail().X, LineHeight);
    }

    public static void TableNextRow()
    {
        var f = Cur;
        if (f.Table == null) return;
        f.Table.RowY = Math.Max(f.Cursor.Y, f.MaxY + ItemSpacing.Y);
        f.Cursor = new Vector2(f.Table.StartX, f.Table.RowY);
        f.Join = false;
        currentRow = NewRow(string.Empty);
    }

    public static void TableSetColumnIndex(int column)
    {
        var f = Cur;
        if (f.Table == null) return;
        f.Cursor = new Vector2(f.Table.StartX + column * f.Table.ColumnWidth, f.Table.RowY);
        f.Join = true;
        f.JoinSeparator = column > 0 ? " | " : string.Empty;
    }

    public static void EndTable()
    {
        if (!Pop("table")) return;
        var f = Cur;
        f.Table = null;
        f.Cursor = new Vector2(f.LineStartX, Math.Max(f.Cursor.Y, f.MaxY + ItemSpacing.Y));
        f.Join = false;
        currentRow = null;
    }

    /// <summary>
    /// Only tests the last item's rectangle against the last clicked point; ImGui follows the live
    /// mouse and ignores items covered by another window.
    /// </summary>
    public static bool IsItemHovered() => Inside(mousePos, lastItemMin, lastItemMax);

    public static bool IsMouseHoveringRect(Vector2 min, Vector2 max) => Inside(mousePos, min, max);

    /// <summary>True when the current window is the one on top at the mouse, popups being above all windows.</summary>
    public static bool IsWindowHovered(ImGuiHoveredFlags flags) =>
        lastLayers.Where(l => Inside(mousePos, l.Min, l.Max)).OrderBy(l => l.Popup).LastOrDefault().Root is { } root && root == Cur.Root;

    public static bool IsMouseClicked(ImGuiMouseButton button) => button == ImGuiMouseButton.Left && mouseClicked;

    public static ImDrawListPtr GetWindowDrawList() => default;

    public static ImDrawListPtr GetForegroundDrawList() => default;

    public static bool BeginDragDropSource()
    {
        if (dragSource == null || payloadSet || lastItemId != dragSource) return false;
        Frames.Push(new Frame(lastItemMin, new Vector2(300, 100), Cur.Depth + 1, Padding));
        NewRow("-- dragging --");
        return true;
    }

    public static bool SetDragDropPayload(string type, ReadOnlySpan<byte> data)
    {
        if (payload != null)
        {
            NativeMemory.Free(payload->Data);
            NativeMemory.Free(payload);
        }

        payload = (ImGuiPayload*)NativeMemory.AllocZeroed((nuint)sizeof(ImGuiPayload));
        payload->Data = NativeMemory.Alloc((nuint)Math.Max(1, data.Length));
        data.CopyTo(new Span<byte>(payload->Data, data.Length));
        payload->DataSize = data.Length;
        payloadType = type;
        payloadSet = true;
        payloadFrame = frameNumber;
        return true;
    }

    public static void EndDragDropSource()
    {
        Frames.Pop();
        currentRow = null;
    }

    public static bool BeginDragDropTarget() => payloadSet && frameNumber > payloadFrame && !deliveredThisFrame && dragTarget != null && lastItemId == dragTarget;

    public static ImGuiPayloadPtr AcceptDragDropPayload(string type)
    {
        if (payload == null || type != payloadType) return default;
        payload->Delivery = true;
        deliveredThisFrame = true;
        return new ImGuiPayloadPtr(payload);
    }

    public static void EndDragDropTarget()
    {
    }

    internal static void Begin(string name, ref bool open, Vector2 size, ImGuiWindowFlags flags)
    {
        Push("window");
        var id = IdPart(name);
        if (!WindowOrder.Contains(id)) WindowOrder.Add(id);
        int place = WindowOrder.IndexOf(id);
        var frame = new Frame(new Vector2(20 + 30 * place, 20 + 30 * place), size, 0, Padding) { Root = id };
        frame.Cursor.Y += LineHeight;
        layers.Add((id, false, frame.Pos, frame.Pos + size));
        Frames.Push(frame);
        IdStack.Add(id);
        Rows.Add(new Row(-1, string.Empty));
        currentRow = frame.TitleRow = NewRow($"== {Visible(name)} ==");
    }

    internal static void End()
    {
        if (!Pop("window") || Frames.Count == 0) return;
        Frames.Pop();
        IdStack.RemoveAt(IdStack.Count - 1);
        currentRow = null;
    }

    /// <summary>A button in the current window's title bar, shown on its title row.</summary>
    internal static bool TitleBarButton(string label)
    {
        var f = Cur;
        var id = Widget(label + "##TitleBar", "button", inline: true);
        f.TitleRow!.Text.Append($" [{widgets.Count} {label}]");
        f.TitleButtons++;
        lastItemMin = f.Pos + new Vector2(f.Size.X - LineHeight * f.TitleButtons, 0);
        lastItemMax = lastItemMin + new Vector2(LineHeight);
        return TakeInput(id, out _);
    }

    internal static void Shape(string kind, uint? color, params Vector2[] points)
    {
        var where = string.Join(" ", points.Select(p => $"({MathF.Round(p.X)},{MathF.Round(p.Y)})"));
        Note(color is { } c ? $"{kind} {where} #{BinaryPrimitives.ReverseEndianness(c):X8}" : $"{kind} {where}");
    }

    internal static void ResetAll()
    {
        WindowOrder.Clear();
        OpenPopups.Clear();
        ModalPopups.Clear();
        SelectedTabs.Clear();
        PendingInput.Clear();
        lastWidgets = new List<WidgetInfo>();
        pendingRightClick = dragSource = dragTarget = null;
        payloadSet = pendingMouseClick = false;
        mousePos = new Vector2(-1, -1);
        ClipboardText = string.Empty;
        layers.Clear();
        NewFrame();
    }

    internal static void NewFrame()
    {
        Stacks.Clear();
        Errors.Clear();
        Rows.Clear();
        IdStack.Clear();
        Frames.Clear();
        DrawnPopups.Clear();
        TabBars.Clear();
        widgets = new List<WidgetInfo>();
        currentRow = null;
        lastItemId = placingWidget = null;
        nextItemWidth = null;
        nextWindowPos = null;
        disabledDepth = 0;
        mouseClicked = pendingMouseClick;
        pendingMouseClick = false;
        deliveredThisFrame = false;
        (lastLayers, layers) = (layers, new());
        frameNumber++;
        Frames.Push(new Frame(Vector2.Zero, DisplaySize, -1, 0f));
    }

    internal static string EndFrame()
    {
        foreach (var name in StackNames)
        {
            if (Stacks.TryGetValue(name, out var left) && left != 0)
            {
                Errors.Add($"error: {left} {name} push(es) left without a pop at the end of the frame");
            }
        }

        if (deliveredThisFrame)
        {
            dragSource = dragTarget = null;
            payloadSet = false;
        }

        lastWidgets = widgets;
        PendingInput.Clear();
        pendingRightClick = null;
        var screen = new StringBuilder();
        foreach (var row in Rows)
        {
            var indent = new string(' ', 2 * Math.Max(0, row.Depth));
            if (row.Text.Length > 0 || row.Depth < 0) screen.Append(indent).Append(row.Text).Append('\n');
            foreach (var note in row.Notes) screen.Append(indent).Append("    ").Append(note).Append('\n');
        }

        foreach (var error in Errors) screen.Append(error).Append('\n');
        return screen.ToString().TrimStart('\n');
    }

    internal static string? Input(string target, string kind, string? text)
    {
        var w = Find(target);
        if (w == null) return $"no widget '{target}' on the last screen";
        if (w.Disabled) return $"'{target}' is disabled";
        // Only a modal the last frame drew is on the screen; one left undrawn blocks nothing.
        var modal = OpenPopups.LastOrDefault(p => ModalPopups.Contains(p) && lastWidgets.Any(x => x.Popups.Contains(p)));
        if (modal != null && !w.Popups.Contains(modal)) return $"'{target}' is behind an open popup";
        bool wasOpen = w.Popup != null && OpenPopups.Contains(w.Popup);
        OpenPopups.RemoveAll(p => !ModalPopups.Contains(p) && !w.Popups.Contains(p));
        if (kind == "rclick")
        {
            pendingRightClick = w.Id;
        }
        else if (kind == "type")
        {
            if (w.Kind != "field") return $"'{target}' takes no text";
            PendingInput[w.Id] = text;
        }
        else if (w.Kind == "field")
        {
            return $"'{target}' takes text: type {target} TEXT";
        }
        else if (w.Kind == "tab")
        {
            SelectedTabs[w.Parent!] = w.Id;
        }
        else if (w.Kind == "combo")
        {
            if (!wasOpen) OpenPopups.Add(w.Popup!);
        }
        else
        {
            PendingInput[w.Id] = null;
        }

        return null;
    }

    internal static string? Drag(string source, string target)
    {
        var from = Find(source);
        var to = Find(target);
        if (from == null || to == null) return $"no widget '{(from == null ? source : target)}' on the last screen";
        dragSource = from.Id;
        dragTarget = to.Id;
        payloadSet = false;
        return null;
    }

    internal static void MouseClickAt(Vector2 point)
    {
        mousePos = point;
        pendingMouseClick = true;
    }

    private static WidgetInfo? Find(string target)
    {
        if (int.TryParse(target, out var number)) return number >= 1 && number <= lastWidgets.Count ? lastWidgets[number - 1] : null;
        return lastWidgets.FirstOrDefault(w => w.Label == target)
            ?? lastWidgets.FirstOrDefault(w => string.Equals(w.Label, target, StringComparison.OrdinalIgnoreCase));
    }

    private static bool MenuEntry(string label, bool selected)
    {
        var id = Widget(label, "button");
        AddItem(Boxed(label, string.Empty) + (selected ? " *" : string.Empty), GetContentRegionAvail().X, LineHeight);
        if (!TakeInput(id, out _)) return false;
        CloseCurrentPopup();
        return true;
    }

    private static bool Field(string label, string? hint, ref string value, int maxLength)
    {
        var id = Widget(label, "field");
        if (hint != null && Visible(label).Length == 0) widgets[^1].Label = hint;
        bool changed = TakeInput(id, out var typed);
        if (changed) value = typed!.Length > maxLength ? typed[..maxLength] : typed;
        AddField(label, hint, value.Replace("\n", "\\n"));
        return changed;
    }

    private static void AddField(string label, string? hint, string value)
    {
        var name = Visible(label).Length > 0 ? Visible(label) : hint;
        var text = name == null ? $"[{widgets.Count}] {value}" : $"[{widgets.Count}] {name}: {value}";
        AddItem(disabledDepth > 0 ? text + " (disabled)" : text, nextItemWidth ?? 200f, LineHeight);
        nextItemWidth = null;
    }

    private static string Boxed(string label, string mark, bool markFirst = false)
    {
        var shown = Visible(label);
        var n = widgets.Count;
        var text = markFirst ? $"[{n} {mark}]{(shown.Length > 0 ? " " + shown : string.Empty)}" : shown.Length > 0 ? $"[{n} {shown}]" : $"[{n}]";
        return disabledDepth > 0 ? text + " (disabled)" : text;
    }

    /// <summary>Registers an interactive widget under the next number and returns its id.</summary>
    private static string Widget(string label, string kind, bool rawId = false, bool inline = false)
    {
        var id = rawId ? label : IdOf(label);
        widgets.Add(new WidgetInfo(id, kind, Visible(label), DrawnPopups.ToArray(), disabledDepth > 0));
        if (inline) lastItemId = id;
        else placingWidget = id;
        return id;
    }

    private static bool TakeInput(string id, out string? text)
    {
        text = null;
        if (disabledDepth > 0 || !PendingInput.TryGetValue(id, out text)) return false;
        PendingInput.Remove(id);
        return true;
    }

    /// <summary>Places an item at the cursor: on the current row after SameLine, else on a new row.</summary>
    private static void AddItem(string? text, float width, float height, bool isItem = true)
    {
        var f = Cur;
        bool join = f.Join;
        var at = f.Cursor;
        if (text != null)
        {
            if (join && currentRow != null && currentRow.Depth == f.Depth) currentRow.Text.Append(currentRow.Text.Length > 0 ? f.JoinSeparator : string.Empty).Append(text);
            else currentRow = NewRow(text);
        }

        f.Join = false;
        f.JoinSeparator = " ";
        f.LineHeightNow = join ? Math.Max(f.LineHeightNow, height) : height;
        f.PrevPos = at;
        f.PrevSize = new Vector2(width, height);
        f.Cursor = new Vector2(f.LineStartX, at.Y + f.LineHeightNow + ItemSpacing.Y);
        f.MaxY = Math.Max(f.MaxY, at.Y + height);
        if (f.Groups.TryPeek(out var group)) group.Grow(at.X + width, at.Y + height);
        if (!isItem) return;
        lastItemMin = f.Pos + at;
        lastItemMax = lastItemMin + new Vector2(width, height);
        lastItemId = placingWidget;
        placingWidget = null;
    }

    private static void BeginPopupFrame(string id, string stack, string? title, Vector2 pos, Vector2 size)
    {
        Push(stack);
        DrawnPopups.Push(id);
        var frame = new Frame(pos, size, Cur.Depth + 1, Padding) { Root = id };
        bool modal = ModalPopups.Contains(id);
        layers.Add((id, true, modal ? Vector2.Zero : pos, modal ? DisplaySize : pos + size));
        Frames.Push(frame);
        IdStack.Add(id);
        currentRow = title == null ? null : NewRow(title);
        if (title != null) frame.Cursor.Y += LineHeight;
    }

    private static void EndPopupFrame(string stack)
    {
        if (!Pop(stack) || Frames.Count < 2) return;
        Frames.Pop();
        DrawnPopups.Pop();
        IdStack.RemoveAt(IdStack.Count - 1);
        currentRow = null;
    }

    private static Row NewRow(string text)
    {
        var row = new Row(Cur.Depth, text);
        Rows.Add(row);
        return row;
    }

    private static void Note(string note)
    {
        currentRow ??= NewRow(string.Empty);
        currentRow.Notes.Add(note);
    }

    private static float Width(float requested, float natural)
    {
        return requested > 0f ? requested : requested < 0f ? Math.Max(1f, GetContentRegionAvail().X + requested) : natural;
    }

    private static void Push(string stack) => Stacks[stack] = Stacks.GetValueOrDefault(stack) + 1;

    private static bool Pop(string stack, int count = 1)
    {
        int depth = Stacks.GetValueOrDefault(stack);
        if (depth < count)
        {
            Errors.Add($"error: {count} {stack} pop(s) with only {depth} pushed");
            Stacks[stack] = 0;
            return false;
        }

        Stacks[stack] = depth - count;
        return true;
    }

    private static bool Inside(Vector2 p, Vector2 min, Vector2 max) => p.X >= min.X && p.Y >= min.Y && p.X <= max.X && p.Y <= max.Y;

    /// <summary>What ImGui shows of a label: the part before "##".</summary>
    private static string Visible(string label)
    {
        int hashes = label.IndexOf("##", StringComparison.Ordinal);
        return hashes < 0 ? label : label[..hashes];
    }

    /// <summary>What ImGui hashes of a label: all of it, or from "###" on when it has one.</summary>
    private static string IdPart(string label)
    {
        int hashes = label.IndexOf("###", StringComparison.Ordinal);
        return hashes < 0 ? label : label[hashes..];
    }

    private static string IdOf(string label) => string.Join("/", IdStack) + "/" + IdPart(label);

    private sealed class Row(int depth, string text)
    {
        public int Depth { get; } = depth;

        public StringBuilder Text { get; } = new(text);

        public List<string> Notes { get; } = new();
    }

    private sealed class WidgetInfo(string id, string kind, string label, string[] popups, bool disabled)
    {
        public string Id { get; } = id;

        public string Kind { get; } = kind;

        public string Label { get; set; } = label;

        public string[] Popups { get; } = popups;

        public bool Disabled { get; } = disabled;

        public string? Popup { get; set; }

        public string? Parent { get; set; }
    }

    private sealed class Group(Vector2 start, float lineStartX)
    {
        public Vector2 Start { get; } = start;

        public float LineStartX { get; } = lineStartX;

        public float MaxX { get; private set; } = start.X;

        public float MaxY { get; private set; } = start.Y;

        public void Grow(float x, float y)
        {
            MaxX = Math.Max(MaxX, x);
            MaxY = Math.Max(MaxY, y);
        }
    }

    private sealed class TabBar(string id, Row header)
    {
        public string Id { get; } = id;

        public Row Header { get; } = header;

        public string? First { get; set; }

        public bool AnySelected { get; set; }
    }

    private sealed class Table(float startX, float columnWidth)
    {
        public List<string> Headers { get; } = new();

        public float StartX { get; } = startX;

        public float ColumnWidth { get; } = columnWidth;

        public float RowY { get; set; }
    }

    /// <summary>The layout of one window, child or popup: its place, size and cursor.</summary>
    private sealed class Frame
    {
        public Frame(Vector2 pos, Vector2 size, int depth, float padding)
        {
            Pos = pos;
            Size = size;
            Depth = depth;
            Cursor = new Vector2(padding);
            LineStartX = padding;
        }

        public Vector2 Pos;
        public Vector2 Size;
        public int Depth;
        public Vector2 Cursor;
        public float LineStartX;
        public float ColumnX;
        public Vector2 PrevPos;
        public Vector2 PrevSize;
        public float LineHeightNow;
        public float MaxY;
        public bool Join;
        public string JoinSeparator = " ";
        public float ColumnsStartY;
        public float ColumnsMaxY;
        public float FirstColumnWidth;
        public int TitleButtons;
        public string? Root;
        public Row? TitleRow;
        public Table? Table;
        public readonly Stack<Group> Groups = new();
    }
}
