/*
 * Draws a drink's icon into the current ImGui window at the cursor, at the size the caller gives.
 * DrawDrinkIcon either shows a game icon fetched through the texture provider or paints a glass
 * shape with draw-list primitives. Both are anchored at the cursor position read before anything
 * is drawn. A game icon moves the layout cursor itself, while the painted glass only adds shapes
 * to the window draw list, so space is reserved for it afterwards. An optional garnish game icon
 * is then added to the same draw list over the bottom-right corner, and it sits on top because it
 * is added last.
 */
using System;
using System.Buffers.Binary;
using System.Numerics;
using Dalamud.Plugin.Services;
using Dalamud.Bindings.ImGui;
using Dalamud.Interface.Textures.TextureWraps;
using BartenderHelper.Models;

namespace BartenderHelper.Services;

/// <summary>
/// Holds only the texture provider and caches nothing itself, so every call asks the provider for
/// its textures again and repaints the icon.
/// </summary>
public class DrinkIconRenderer
{
    private readonly ITextureProvider textureProvider;

    public DrinkIconRenderer(ITextureProvider textureProvider)
    {
        this.textureProvider = textureProvider;
    }

    /// <summary>
    /// Draws one icon and, in both modes, leaves the cursor past an item of the given size. A null
    /// recipe draws nothing and reserves no space. Any IconMode other than zero takes the painted
    /// path.
    /// </summary>
    public void DrawDrinkIcon(Recipe recipe, Vector2 size)
    {
        if (recipe == null) return;

        // Read before any item is submitted because the Image, Button or Dummy call moves the
        // cursor. The garnish placement at the end relies on this still being the icon's top-left
        // corner.
        Vector2 pos = ImGui.GetCursorScreenPos();
        ImDrawListPtr drawList = ImGui.GetWindowDrawList();

        // 1. Mode Game Icon
        if (recipe.IconMode == 0)
        {
            // A GameIconId of zero or below falls back to 24405, the same id as the first
            // DrinkIcons entry in IconDatabase.
            int targetIconId = recipe.GameIconId > 0 ? recipe.GameIconId : 24405;
            var icon = GetGameIconSafe((uint)targetIconId);
            // When the lookup fails or gives no handle, a button with a wine-glass emoji takes the
            // same size, so the layout still advances by size.
            if (icon != null && icon.Handle != IntPtr.Zero)
            {
                ImGui.Image(icon.Handle, size);
            }
            else
            {
                // The colour is pushed around this one button only and popped right after, so the
                // push and pop stay paired and later buttons keep the window style.
                ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.35f, 0.20f, 0.12f, 1.0f));
                ImGui.Button("🍷", size);
                ImGui.PopStyleColor();
            }
        }
        // 2. Mode Custom Procedural Drawing
        else
        {
            DrawProceduralGlassIcon(recipe, pos, size, drawList);
            ImGui.Dummy(size); // Reserve layout space for the drawn icon
        }

        // 3. Draw Garnish Image if exists (Game style overlay)
        if (recipe.GarnishIconId > 0)
        {
            // The garnish is 45% of the icon in each direction, and its bottom-right corner sits 2
            // px past the icon's. For a 48x48 icon at (100, 200), gSize is 21.6x21.6 and gPos is
            // (100 + 48 - 21.6 + 2, 200 + 48 - 21.6 + 2) = (128.4, 228.4), so it reaches (150,
            // 250). It takes no layout space.
            float garnishSize = size.X * 0.45f;
            var garnish = GetGameIconSafe((uint)recipe.GarnishIconId);
            // A garnish id that fails to load is skipped, and the base icon stays as drawn.
            if (garnish != null && garnish.Handle != IntPtr.Zero)
            {
                Vector2 gSize = new Vector2(garnishSize, size.Y * 0.45f);
                Vector2 gPos = new Vector2(pos.X + size.X - gSize.X + 2f, pos.Y + size.Y - gSize.Y + 2f);
                drawList.AddImage(garnish.Handle, gPos, gPos + gSize);
            }
        }
    }

    /// <summary>
    /// Returns null for id zero or when the provider throws, so callers only need the null and
    /// handle checks.
    /// </summary>
    private IDalamudTextureWrap? GetGameIconSafe(uint iconId)
    {
        if (iconId <= 0) return null;
        try
        {
            return textureProvider.GetFromGameIcon(new Dalamud.Interface.Textures.GameIconLookup(iconId)).GetWrapOrEmpty();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Paints the background panel, then the glass chosen by GlassShape, inside the rectangle from
    /// pos to pos + size. Each shape mixes fixed pixel insets with fractions of size, so its
    /// proportions change with the icon size. The worked numbers below assume a 48x48 icon with pos
    /// at the origin. In every shape the liquid is filled before the outline, so the outline
    /// strokes stay visible over the liquid's edges.
    /// </summary>
    private void DrawProceduralGlassIcon(Recipe recipe, Vector2 pos, Vector2 size, ImDrawListPtr drawList)
    {
        // A stored colour of zero means unset and is replaced by a default, which means fully
        // transparent black can never be chosen as a colour. Recipes store 0xRRGGBBAA and ImGui
        // takes 0xAABBGGRR, so the bytes are reversed.
        uint bgColor = BinaryPrimitives.ReverseEndianness(recipe.BgColorRgba != 0 ? recipe.BgColorRgba : 0xFFFFFFFF);
        // For example, a stored 0x11223344 becomes 0x44332211, which ImGui reads as R 0x11, G
        // 0x22, B 0x33 and A 0x44.
        uint borderColor = BinaryPrimitives.ReverseEndianness(recipe.BgBorderColorRgba != 0 ? recipe.BgBorderColorRgba : 0xB3B3C0FF);
        // The outline colour is fixed and never comes from the recipe.
        uint outlineColor = ImGui.ColorConvertFloat4ToU32(new Vector4(0.15f, 0.15f, 0.2f, 1.0f));
        uint liquidColor = BinaryPrimitives.ReverseEndianness(recipe.LiquidColorRgba != 0 ? recipe.LiquidColorRgba : 0xE63946FF);

        // Background rounded panel
        drawList.AddRectFilled(pos, pos + size, bgColor, 4f);
        // The border is stroked 1.5 px wide over the filled panel with the same 4 px rounding, so
        // its corners follow the fill.
        drawList.AddRect(pos, pos + size, borderColor, 4f, ImDrawFlags.None, 1.5f);

        // A blank shape name falls back to Highball. Matching is exact and case-sensitive, so a
        // name outside the case labels, such as "martini", also reaches the default Highball
        // branch.
        string shape = string.IsNullOrWhiteSpace(recipe.GlassShape) ? "Highball" : recipe.GlassShape;
        // This horizontal centre is shared by every stem, straw and centred width below.
        float cx = pos.X + size.X / 2f;

        switch (shape)
        {
            case "Martini":
                {
                    // At size 48, the rim is at y 8, the fold at 14, the cup apex (liquidY) at
                    // 27.84 and the foot at 42. The liquid triangle starts at the fold, 3 px in
                    // from each rim corner, and stops 2 px above the apex, which leaves a gap
                    // between glass and drink.
                    float topY = pos.Y + 8f;
                    float leftX = pos.X + 6f;
                    float rightX = pos.X + size.X - 6f;
                    float liquidY = pos.Y + size.Y * 0.58f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float foldY = topY + 6f;

                    // Liquid top triangle (from fold to base liquidY)
                    drawList.AddTriangleFilled(
                        new Vector2(leftX + 3f, foldY),
                        new Vector2(rightX - 3f, foldY),
                        new Vector2(cx, liquidY - 2f),
                        liquidColor);

                    // Outline glass cup
                    drawList.AddTriangle(
                        new Vector2(leftX, topY),
                        new Vector2(rightX, topY),
                        new Vector2(cx, liquidY),
                        outlineColor, 2f);

                    // Stem & base
                    drawList.AddLine(new Vector2(cx, liquidY), new Vector2(cx, bottomY), outlineColor, 2f);
                    // The foot is a fixed 16 px wide whatever the icon size.
                    drawList.AddLine(new Vector2(cx - 8f, bottomY), new Vector2(cx + 8f, bottomY), outlineColor, 2f);
                    break;
                }
            case "Lowball":
                {
                    // At size 48, the walls run from x 6 to 42 and from y 16 to 42. The liquid
                    // runs from y 22 down to 39, 2 px inside the walls, so the top 6 px of the
                    // glass stay empty.
                    float leftX = pos.X + 6f;
                    float rightX = pos.X + size.X - 6f;
                    float topY = pos.Y + 16f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float liquidY = topY + 6f;

                    // Liquid (rectangle filling from liquidY to bottom)
                    drawList.AddRectFilled(
                        new Vector2(leftX + 2f, liquidY),
                        new Vector2(rightX - 2f, bottomY - 3f),
                        liquidColor, 2f);

                    // Outline glass walls
                    drawList.AddRect(
                        new Vector2(leftX, topY),
                        new Vector2(rightX, bottomY),
                        outlineColor, 2f, ImDrawFlags.None, 2f);

                    // Inner line meniscus
                    drawList.AddLine(new Vector2(leftX, bottomY - 4f), new Vector2(rightX, bottomY - 4f), outlineColor, 1.5f);
                    break;
                }
            case "Hurricane":
                {
                    // At size 48, the rim is at y 6, the neck at 18.24, the bulb base at 34.56 and
                    // the foot at 42. The outline narrows from 8 px in at the rim to 13 px in at
                    // the neck, then widens to 7 px in at the bulb base. The two liquid quads
                    // share their neck vertices, so the fill is continuous.
                    float topY = pos.Y + 6f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float neckTopY = pos.Y + size.Y * 0.38f;
                    float liquidY = pos.Y + size.Y * 0.72f;
                    float topLeftX = pos.X + 8f;
                    float topRightX = pos.X + size.X - 8f;
                    float neckLeftX = pos.X + 13f;
                    float neckRightX = pos.X + size.X - 13f;
                    float bottomLeftX = pos.X + 7f;
                    float bottomRightX = pos.X + size.X - 7f;
                    float liquidLineY = topY + 7f;

                    // Liquid fill regions
                    drawList.AddQuadFilled(
                        new Vector2(topLeftX + 2f, liquidLineY),
                        new Vector2(topRightX - 2f, liquidLineY),
                        new Vector2(neckRightX - 1f, neckTopY),
                        new Vector2(neckLeftX + 1f, neckTopY),
                        liquidColor);

                    drawList.AddQuadFilled(
                        new Vector2(neckLeftX + 1f, neckTopY),
                        new Vector2(neckRightX - 1f, neckTopY),
                        new Vector2(bottomRightX - 2f, liquidY - 2f),
                        new Vector2(bottomLeftX + 2f, liquidY - 2f),
                        liquidColor);

                    // Outlines
                    drawList.AddLine(new Vector2(topLeftX, topY), new Vector2(topRightX, topY), outlineColor, 2f); // top rim
                    drawList.AddLine(new Vector2(topLeftX, topY), new Vector2(neckLeftX, neckTopY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(topRightX, topY), new Vector2(neckRightX, neckTopY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(neckLeftX, neckTopY), new Vector2(bottomLeftX, liquidY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(neckRightX, neckTopY), new Vector2(bottomRightX, liquidY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(bottomLeftX, liquidY), new Vector2(bottomRightX, liquidY), outlineColor, 2f); // base line of bulb
                    // The stem starts at the bulb base, so liquidY doubles as the bottom of the
                    // glass body here.
                    drawList.AddLine(new Vector2(cx, liquidY), new Vector2(cx, bottomY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(cx - 7f, bottomY), new Vector2(cx + 7f, bottomY), outlineColor, 2f);
                    break;
                }
            case "Goblet":
                {
                    // At size 48, the rim is at y 7.68 with half-width 11.52 around x 24. The
                    // walls go straight down to 19.84 and then converge on the stem top at 27.84,
                    // and the foot is at 42 with half-width 9.6. The liquid uses 85% of the rim
                    // half-width and stops 6 px above the stem top, which keeps it inside the
                    // outline.
                    float topY = pos.Y + size.Y * 0.16f;
                    float liquidY = pos.Y + size.Y * 0.58f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float halfW = size.X * 0.24f;
                    float baseHalfW = size.X * 0.20f;
                    float leftX = cx - halfW;
                    float rightX = cx + halfW;
                    float liquidTopY = topY + size.Y * 0.12f;
                    float innerLeftX = cx - halfW * 0.85f;
                    float innerRightX = cx + halfW * 0.85f;

                    // Liquid fill
                    drawList.AddQuadFilled(
                        new Vector2(innerLeftX, liquidTopY),
                        new Vector2(innerRightX, liquidTopY),
                        new Vector2(innerRightX - 2f, liquidY - 6f),
                        new Vector2(innerLeftX + 2f, liquidY - 6f),
                        liquidColor);

                    // Goblet outlines
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(rightX, topY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(leftX, liquidY - 8f), outlineColor, 2f);
                    drawList.AddLine(new Vector2(rightX, topY), new Vector2(rightX, liquidY - 8f), outlineColor, 2f);
                    drawList.AddLine(new Vector2(leftX, liquidY - 8f), new Vector2(cx, liquidY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(rightX, liquidY - 8f), new Vector2(cx, liquidY), outlineColor, 2f);
                    // The stem and foot are stroked at 2.5 px, heavier than the bowl lines.
                    drawList.AddLine(new Vector2(cx, liquidY), new Vector2(cx, bottomY), outlineColor, 2.5f);
                    drawList.AddLine(new Vector2(cx - baseHalfW, bottomY), new Vector2(cx + baseHalfW, bottomY), outlineColor, 2.5f);
                    break;
                }
            case "Wine":
                {
                    // At size 48, the rim is at y 7.68 with half-width 8.64, the bowl is widest at
                    // 19.2 with half-width 12, the point is at 28.8 and the foot at 42. Because
                    // the rim is narrower than the bowl, the sides slope outward to the widest
                    // line and then meet at the stem. The liquid starts at y 15.36 with half-width
                    // 10.08. It is a quad down to the widest line plus a triangle that stops 1.5
                    // px above the point.
                    float topY = pos.Y + size.Y * 0.16f;
                    float neckY = pos.Y + size.Y * 0.40f;
                    float lowerY = pos.Y + size.Y * 0.60f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float halfW = size.X * 0.18f;
                    float bowlHalfW = size.X * 0.25f;
                    // This half-width is used for the foot line, not the stem.
                    float stemHalfW = size.X * 0.20f;
                    float leftX = cx - halfW;
                    float rightX = cx + halfW;
                    float bowlLeftX = cx - bowlHalfW;
                    float bowlRightX = cx + bowlHalfW;
                    float liquidY = pos.Y + size.Y * 0.32f;

                    // Liquid region inside wine bowl (simulated up to liquidY)
                    drawList.AddQuadFilled(
                        new Vector2(cx - size.X * 0.21f, liquidY),
                        new Vector2(cx + size.X * 0.21f, liquidY),
                        new Vector2(bowlRightX, neckY),
                        new Vector2(bowlLeftX, neckY),
                        liquidColor);
                    drawList.AddTriangleFilled(
                        new Vector2(bowlLeftX, neckY),
                        new Vector2(bowlRightX, neckY),
                        new Vector2(cx, lowerY - 1.5f),
                        liquidColor);

                    // Outline structure
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(rightX, topY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(bowlLeftX, neckY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(rightX, topY), new Vector2(bowlRightX, neckY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(bowlLeftX, neckY), new Vector2(cx, lowerY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(bowlRightX, neckY), new Vector2(cx, lowerY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(cx, lowerY), new Vector2(cx, bottomY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(cx - stemHalfW, bottomY), new Vector2(cx + stemHalfW, bottomY), outlineColor, 2f);
                    break;
                }
            case "Mug":
                {
                    // At size 48, the body spans x 8 to 36 and y 12 to 41. The 12 px kept on the
                    // right hold the handle circle: it is centred 3 px outside the wall at (39,
                    // 26) with radius 5, so it reaches x 44. The liquid starts 6 px below the rim.
                    float leftX = pos.X + 8f;
                    float rightX = pos.X + size.X - 12f; // reserved for handle
                    float topY = pos.Y + 12f;
                    float bottomY = pos.Y + size.Y - 7f;
                    float liquidY = topY + 6f;

                    // Liquid fill
                    drawList.AddRectFilled(
                        new Vector2(leftX + 2f, liquidY),
                        new Vector2(rightX - 2f, bottomY - 2f),
                        liquidColor, 2f);

                    // Mug outline
                    drawList.AddRect(
                        new Vector2(leftX, topY),
                        new Vector2(rightX, bottomY),
                        outlineColor, 3f, ImDrawFlags.None, 2f);

                    // Handle outline (on right)
                    drawList.AddCircle(new Vector2(rightX + 3f, pos.Y + size.Y / 2f + 2f), 5f, outlineColor, 12, 2f);

                    // Steam lines
                    drawList.AddLine(new Vector2(leftX + 4f, topY - 2f), new Vector2(leftX + 4f, topY - 6f), outlineColor, 1.5f);
                    // The three steam strokes stand just above the rim, and the middle one sits 1
                    // px left of centre and 1 px higher than the other two.
                    drawList.AddLine(new Vector2(cx - 1f, topY - 3f), new Vector2(cx - 1f, topY - 7f), outlineColor, 1.5f);
                    drawList.AddLine(new Vector2(rightX - 5f, topY - 2f), new Vector2(rightX - 5f, topY - 6f), outlineColor, 1.5f);
                    break;
                }
            case "Shot":
                {
                    // At size 48, the rim is at y 13.44 with half-width 10.56 and the base at 42
                    // with half-width 7.68, so the glass tapers. The liquid runs from y 17.28 down
                    // to 33.36, leaving an empty band 8.64 px high above the base. The liquid's
                    // lower corners use the base half-width, so the fill stays inside the sloping
                    // walls.
                    float topY = pos.Y + size.Y * 0.28f;
                    float bottomY = pos.Y + size.Y - 6f;
                    float liquidY = bottomY - size.Y * 0.18f;
                    float topHalfW = size.X * 0.22f;
                    float bottomHalfW = size.X * 0.16f;
                    float leftX = cx - topHalfW;
                    float rightX = cx + topHalfW;
                    float botLeftX = cx - bottomHalfW;
                    float botRightX = cx + bottomHalfW;
                    float liquidLineY = topY + size.Y * 0.08f;

                    // Liquid fill
                    drawList.AddQuadFilled(
                        new Vector2(leftX + 2f, liquidLineY),
                        new Vector2(rightX - 2f, liquidLineY),
                        new Vector2(botRightX - 2f, liquidY),
                        new Vector2(botLeftX + 2f, liquidY),
                        liquidColor);

                    // Outlines
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(rightX, topY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(leftX, topY), new Vector2(botLeftX, bottomY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(rightX, topY), new Vector2(botRightX, bottomY), outlineColor, 2f);
                    drawList.AddLine(new Vector2(botLeftX, bottomY), new Vector2(botRightX, bottomY), outlineColor, 2f);
                    // Meniscus line
                    drawList.AddLine(new Vector2(botLeftX + 1f, liquidY), new Vector2(botRightX - 1f, liquidY), outlineColor, 1.5f);
                    break;
                }
            default: // Highball
                {
                    // At size 48, the walls run from x 13.44 to 34.56 and from y 3.84 to 44.16.
                    // The liquid runs from 9.6 down to 40.16, the same height as the meniscus
                    // line. The straw starts at y 0.96, above the rim near the right wall, and
                    // ends left of centre at (21.89, 20.16) inside the liquid.
                    float topY = pos.Y + size.Y * 0.08f;
                    float bottomY = pos.Y + size.Y - size.Y * 0.08f;
                    float halfW = size.X * 0.22f;
                    float leftX = cx - halfW;
                    float rightX = cx + halfW;
                    float liquidY = topY + size.Y * 0.12f;
                    float meniscusY = bottomY - 4f;

                    // Liquid fill
                    drawList.AddRectFilled(
                        new Vector2(leftX + 2f, liquidY),
                        new Vector2(rightX - 2f, bottomY - 4f),
                        liquidColor, 2f);

                    // Glass outline walls
                    drawList.AddRect(
                        new Vector2(leftX, topY),
                        new Vector2(rightX, bottomY),
                        outlineColor, 2f, ImDrawFlags.None, 2f);

                    // Inner line meniscus
                    drawList.AddLine(new Vector2(leftX, meniscusY), new Vector2(rightX, meniscusY), outlineColor, 1.5f);

                    // Two small square outlines inside the liquid
                    float squareSize = size.X * 0.1f;
                    // squareSize is 4.8 at width 48. This first square spans x from cx - 0.9s to
                    // cx + 0.1s and starts 4 px below the liquid top.
                    drawList.AddRect(new Vector2(cx - squareSize * 0.9f, liquidY + 4f), new Vector2(cx + squareSize * 0.1f, liquidY + 4f + squareSize), outlineColor, 1f);
                    // The second square mirrors the first across cx and starts 3 px below it, so
                    // the pair is staggered across the centre line.
                    drawList.AddRect(new Vector2(cx - squareSize * 0.1f, liquidY + 4f + squareSize + 3f), new Vector2(cx + squareSize * 0.9f, liquidY + 4f + squareSize * 2 + 3f), outlineColor, 1f);

                    // Straw line
                    drawList.AddLine(new Vector2(rightX - 4f, topY - size.Y * 0.06f), new Vector2(leftX + halfW * 0.8f, liquidY + squareSize * 2.2f), outlineColor, 1.5f);
                    break;
                }
        }
    }
}
