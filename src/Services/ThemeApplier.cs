/*
 * Applies one of four color palettes to ImGui by pushing style colors, and returns a disposable
 * scope that pops exactly what was pushed. A caller calls PushTheme, draws its widgets, then
 * disposes the scope so ImGui's style stacks return to their earlier state. The scope only stores
 * counts and touches ImGui only in Dispose, so the pop has to happen in the same frame and in
 * nesting order with any other pushes. Names that match no case get the Mahogany Lounge palette.
 */
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace BartenderHelper.Services;

public static class ThemeApplier
{
    /// <summary>
    /// A value type, so holding one in a local needs no heap allocation. Disposing two copies of
    /// the same scope would pop twice, so it must be disposed exactly once.
    /// </summary>
    public struct ThemeScope : System.IDisposable
    {
        /// <summary>
        /// Number of colors to pop. It must equal the pushes made, or ImGui's color stack is left
        /// unbalanced or loses entries pushed by outer code.
        /// </summary>
        private readonly int pushedColors;
        /// <summary>
        /// Counted separately because ImGui keeps colors and style variables on separate stacks.
        /// </summary>
        private readonly int pushedVars;

        public ThemeScope(int pushedColors, int pushedVars)
        {
            this.pushedColors = pushedColors;
            this.pushedVars = pushedVars;
        }

        /// <summary>
        /// Pops colors, then variables; the zero checks skip a call when nothing was pushed, e.g. a
        /// scope built with (28, 0) pops 28 colors and makes no PopStyleVar call.
        /// </summary>
        public void Dispose()
        {
            if (pushedColors > 0) ImGui.PopStyleColor(pushedColors);
            if (pushedVars > 0) ImGui.PopStyleVar(pushedVars);
        }
    }

    /// <summary>
    /// Matches themeName by exact, case-sensitive comparison, so null or an unknown name such as
    /// "ember noir" gets the default palette. Every case pushes 28 colors and records that count in
    /// the returned scope.
    /// </summary>
    public static ThemeScope PushTheme(string themeName)
    {
        int pushedColors = 0;
        // No case pushes style variables, so this stays zero and Dispose never calls PopStyleVar.
        int pushedVars = 0;

        // All four cases push the same 28 ImGuiCol slots in the same order and differ only in
        // their values. A new slot has to be added to every case, with every count raised to
        // match.
        switch (themeName)
        {
            // Near-black backgrounds with a red tint, and saturated reds on headers, buttons, tabs
            // and check marks.
            case "Ember Noir":
                // Vector4 components are red, green, blue and alpha from 0 to 1; near-white text
                // keeps contrast against the dark backgrounds.
                ImGui.PushStyleColor(ImGuiCol.Text, new Vector4(1.00f, 0.94f, 0.95f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TextDisabled, new Vector4(0.65f, 0.45f, 0.50f, 1.00f));
                // Alpha 0.98 leaves the window just slightly see-through.
                ImGui.PushStyleColor(ImGuiCol.WindowBg, new Vector4(0.07f, 0.04f, 0.05f, 0.98f));
                ImGui.PushStyleColor(ImGuiCol.ChildBg, new Vector4(0.13f, 0.06f, 0.08f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.PopupBg, new Vector4(0.11f, 0.05f, 0.07f, 0.98f));
                ImGui.PushStyleColor(ImGuiCol.Border, new Vector4(0.65f, 0.12f, 0.20f, 0.70f));
                ImGui.PushStyleColor(ImGuiCol.FrameBg, new Vector4(0.20f, 0.07f, 0.10f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgHovered, new Vector4(0.30f, 0.10f, 0.14f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgActive, new Vector4(0.40f, 0.12f, 0.18f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBg, new Vector4(0.20f, 0.05f, 0.08f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBgActive, new Vector4(0.45f, 0.08f, 0.14f, 1.00f));
                // Red rises from 0.55 to 0.75 to 0.85 across Header, HeaderHovered and
                // HeaderActive, so idle, hover and press stay distinguishable; buttons, tabs,
                // scrollbars and separators follow the same pattern.
                ImGui.PushStyleColor(ImGuiCol.Header, new Vector4(0.55f, 0.10f, 0.18f, 0.85f));
                ImGui.PushStyleColor(ImGuiCol.HeaderHovered, new Vector4(0.75f, 0.14f, 0.24f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.HeaderActive, new Vector4(0.85f, 0.16f, 0.28f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.60f, 0.10f, 0.18f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.80f, 0.14f, 0.24f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.95f, 0.18f, 0.30f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Tab, new Vector4(0.25f, 0.06f, 0.09f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.TabHovered, new Vector4(0.70f, 0.12f, 0.22f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.TabActive, new Vector4(0.55f, 0.10f, 0.18f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarBg, new Vector4(0.09f, 0.04f, 0.06f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrab, new Vector4(0.50f, 0.10f, 0.16f, 0.80f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabHovered, new Vector4(0.70f, 0.14f, 0.22f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabActive, new Vector4(0.90f, 0.18f, 0.28f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Separator, new Vector4(0.50f, 0.10f, 0.16f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorHovered, new Vector4(0.75f, 0.14f, 0.24f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorActive, new Vector4(0.90f, 0.18f, 0.28f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.CheckMark, new Vector4(0.95f, 0.20f, 0.30f, 1.00f));
                // Must equal the number of PushStyleColor calls above; a mismatch leaves colors on
                // the stack or pops colors owned by outer code.
                pushedColors = 28;
                break;

            // Neutral dark grey-blue backgrounds with brown and orange accents on borders,
            // headers, buttons and tabs.
            case "Amber Dark":
                ImGui.PushStyleColor(ImGuiCol.Text, new Vector4(0.95f, 0.95f, 0.97f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TextDisabled, new Vector4(0.60f, 0.58f, 0.55f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.WindowBg, new Vector4(0.09f, 0.09f, 0.11f, 0.97f));
                ImGui.PushStyleColor(ImGuiCol.ChildBg, new Vector4(0.15f, 0.15f, 0.19f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.PopupBg, new Vector4(0.12f, 0.12f, 0.15f, 0.98f));
                ImGui.PushStyleColor(ImGuiCol.Border, new Vector4(0.38f, 0.28f, 0.15f, 0.70f));
                ImGui.PushStyleColor(ImGuiCol.FrameBg, new Vector4(0.20f, 0.20f, 0.26f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgHovered, new Vector4(0.28f, 0.26f, 0.32f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgActive, new Vector4(0.34f, 0.30f, 0.36f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBg, new Vector4(0.14f, 0.10f, 0.05f, 1.00f));
                // TitleBgActive is brighter than TitleBg, so the focused window's title bar stands
                // out.
                ImGui.PushStyleColor(ImGuiCol.TitleBgActive, new Vector4(0.28f, 0.16f, 0.05f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Header, new Vector4(0.42f, 0.24f, 0.06f, 0.85f));
                ImGui.PushStyleColor(ImGuiCol.HeaderHovered, new Vector4(0.55f, 0.32f, 0.08f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.HeaderActive, new Vector4(0.65f, 0.38f, 0.10f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.48f, 0.26f, 0.08f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.62f, 0.35f, 0.10f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.75f, 0.42f, 0.12f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Tab, new Vector4(0.20f, 0.14f, 0.08f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.TabHovered, new Vector4(0.50f, 0.28f, 0.10f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.TabActive, new Vector4(0.38f, 0.22f, 0.08f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarBg, new Vector4(0.11f, 0.11f, 0.14f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrab, new Vector4(0.35f, 0.26f, 0.15f, 0.80f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabHovered, new Vector4(0.50f, 0.32f, 0.18f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabActive, new Vector4(0.65f, 0.38f, 0.20f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Separator, new Vector4(0.38f, 0.28f, 0.15f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorHovered, new Vector4(0.55f, 0.32f, 0.18f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorActive, new Vector4(0.70f, 0.40f, 0.20f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.CheckMark, new Vector4(0.85f, 0.48f, 0.15f, 1.00f));
                // Same 28 slots as the other palettes, so the same count.
                pushedColors = 28;
                break;

            // Dark blue backgrounds with cyan-blue accents. WindowBg alpha 0.96 and ChildBg alpha
            // 0.92 are the lowest of the four palettes, so these panels are the most see-through.
            case "Modern Glass":
                ImGui.PushStyleColor(ImGuiCol.Text, new Vector4(0.92f, 0.96f, 1.00f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TextDisabled, new Vector4(0.50f, 0.62f, 0.72f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.WindowBg, new Vector4(0.06f, 0.09f, 0.14f, 0.96f));
                ImGui.PushStyleColor(ImGuiCol.ChildBg, new Vector4(0.11f, 0.17f, 0.25f, 0.92f));
                ImGui.PushStyleColor(ImGuiCol.PopupBg, new Vector4(0.08f, 0.13f, 0.20f, 0.98f));
                ImGui.PushStyleColor(ImGuiCol.Border, new Vector4(0.20f, 0.42f, 0.55f, 0.65f));
                ImGui.PushStyleColor(ImGuiCol.FrameBg, new Vector4(0.14f, 0.22f, 0.32f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgHovered, new Vector4(0.18f, 0.28f, 0.40f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgActive, new Vector4(0.22f, 0.34f, 0.48f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBg, new Vector4(0.05f, 0.12f, 0.18f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBgActive, new Vector4(0.08f, 0.20f, 0.30f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Header, new Vector4(0.10f, 0.34f, 0.48f, 0.85f));
                ImGui.PushStyleColor(ImGuiCol.HeaderHovered, new Vector4(0.14f, 0.45f, 0.62f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.HeaderActive, new Vector4(0.18f, 0.52f, 0.72f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.08f, 0.36f, 0.50f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.12f, 0.48f, 0.68f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.15f, 0.58f, 0.80f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Tab, new Vector4(0.08f, 0.18f, 0.28f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.TabHovered, new Vector4(0.14f, 0.40f, 0.58f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.TabActive, new Vector4(0.12f, 0.32f, 0.46f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarBg, new Vector4(0.07f, 0.12f, 0.18f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrab, new Vector4(0.15f, 0.35f, 0.50f, 0.80f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabHovered, new Vector4(0.20f, 0.45f, 0.62f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabActive, new Vector4(0.25f, 0.55f, 0.75f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Separator, new Vector4(0.20f, 0.42f, 0.55f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorHovered, new Vector4(0.25f, 0.52f, 0.68f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorActive, new Vector4(0.30f, 0.62f, 0.80f, 1.00f));
                // The brightest accent in this palette, so ticks stand out against buttons and
                // frames.
                ImGui.PushStyleColor(ImGuiCol.CheckMark, new Vector4(0.20f, 0.75f, 0.95f, 1.00f));
                // Matches the 28 pushes above, like every other case.
                pushedColors = 28;
                break;

            // This label and default share one block, so Mahogany Lounge is both a named choice
            // and the fallback for every other name.
            case "Mahogany Lounge":
            default:
                // Warm cream text over dark brown backgrounds, with copper and orange accents.
                ImGui.PushStyleColor(ImGuiCol.Text, new Vector4(0.96f, 0.92f, 0.86f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TextDisabled, new Vector4(0.68f, 0.58f, 0.48f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.WindowBg, new Vector4(0.12f, 0.09f, 0.07f, 0.97f));
                ImGui.PushStyleColor(ImGuiCol.ChildBg, new Vector4(0.18f, 0.13f, 0.10f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.PopupBg, new Vector4(0.15f, 0.11f, 0.08f, 0.98f));
                ImGui.PushStyleColor(ImGuiCol.Border, new Vector4(0.42f, 0.28f, 0.18f, 0.65f));
                ImGui.PushStyleColor(ImGuiCol.FrameBg, new Vector4(0.24f, 0.17f, 0.13f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgHovered, new Vector4(0.32f, 0.23f, 0.17f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.FrameBgActive, new Vector4(0.40f, 0.28f, 0.20f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBg, new Vector4(0.18f, 0.10f, 0.05f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.TitleBgActive, new Vector4(0.28f, 0.15f, 0.08f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Header, new Vector4(0.40f, 0.23f, 0.13f, 0.85f));
                ImGui.PushStyleColor(ImGuiCol.HeaderHovered, new Vector4(0.52f, 0.32f, 0.18f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.HeaderActive, new Vector4(0.62f, 0.38f, 0.22f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.38f, 0.22f, 0.11f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.ButtonHovered, new Vector4(0.52f, 0.30f, 0.15f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.ButtonActive, new Vector4(0.62f, 0.36f, 0.19f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Tab, new Vector4(0.22f, 0.14f, 0.09f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.TabHovered, new Vector4(0.45f, 0.28f, 0.15f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.TabActive, new Vector4(0.35f, 0.20f, 0.11f, 1.00f));
                // ScrollbarBg uses alpha 0.60 in every palette, so the track is more transparent
                // than the window behind it.
                ImGui.PushStyleColor(ImGuiCol.ScrollbarBg, new Vector4(0.13f, 0.09f, 0.07f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrab, new Vector4(0.38f, 0.24f, 0.14f, 0.80f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabHovered, new Vector4(0.50f, 0.30f, 0.18f, 0.95f));
                ImGui.PushStyleColor(ImGuiCol.ScrollbarGrabActive, new Vector4(0.62f, 0.36f, 0.20f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.Separator, new Vector4(0.42f, 0.28f, 0.18f, 0.60f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorHovered, new Vector4(0.55f, 0.34f, 0.20f, 0.90f));
                ImGui.PushStyleColor(ImGuiCol.SeparatorActive, new Vector4(0.70f, 0.40f, 0.22f, 1.00f));
                ImGui.PushStyleColor(ImGuiCol.CheckMark, new Vector4(0.88f, 0.55f, 0.20f, 1.00f));
                // Must stay 28 like the other cases, since this block also handles unknown names.
                pushedColors = 28;
                break;
        }

        // Nothing is popped until the scope is disposed, so the palette applies to everything
        // drawn between this return and Dispose.
        return new ThemeScope(pushedColors, pushedVars);
    }
}
