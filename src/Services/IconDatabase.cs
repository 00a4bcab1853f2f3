/*
 * Static picker data: drink and garnish game icon ids with display names and group labels, plus
 * the glass shape names that DrinkIconRenderer paints.
 */
using System.Collections.Generic;

namespace BartenderHelper.Services;

public class GameIconItem
{
    public int IconId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;

    public GameIconItem(int iconId, string name, string category)
    {
        IconId = iconId;
        Name = name;
        Category = category;
    }
}

/// <summary>
/// The first drink id, 24405, is also the renderer's fallback when a recipe has no game icon. The
/// "None" garnish uses id 0, and the renderer draws a garnish only for ids above zero. Every
/// GlassShapes entry matches a case label in the renderer's shape switch except Highball, which the
/// switch's default branch draws.
/// </summary>
public static class IconDatabase
{
    // Common FFXIV crafting/drink GameIcons
    public static readonly List<GameIconItem> DrinkIcons = new List<GameIconItem>
    {
        // Cocktails & Spirits
        new GameIconItem(24405, "Crimson Cider / Cocktail", "Cocktails & Spirits"),
        new GameIconItem(24409, "Frozen Spirits / Mulled Wine", "Cocktails & Spirits"),
        new GameIconItem(24454, "Amra Lassi / Cream Drink", "Cocktails & Spirits"),
        
        // Juices & Soft Drinks
        new GameIconItem(24402, "Golden Apple Juice", "Juices & Soft"),
        new GameIconItem(24403, "Purple Grape Juice", "Juices & Soft"),
        new GameIconItem(24404, "Golden Pineapple Juice", "Juices & Soft"),
        new GameIconItem(24453, "Fresh Aldgoat Milk", "Juices & Soft"),
        
        // Coffee & Cocoa / Tea
        new GameIconItem(24406, "Chamomile Tea", "Teas & Infusions"),
        new GameIconItem(24425, "Bubble Tea", "Teas & Infusions"),
        new GameIconItem(24407, "Espresso con Panna / Hot Cocoa", "Coffee & Cocoa")
    };

    // Common garnish icons
    public static readonly List<GameIconItem> GarnishIcons = new List<GameIconItem>
    {
        new GameIconItem(0, "None", "Garnishes"),
        new GameIconItem(25306, "Rolanberry", "Fruits"),
        new GameIconItem(25305, "Honey Lemon Wheel", "Citrus"),
        new GameIconItem(25312, "Blood Orange Slice", "Citrus"),
        new GameIconItem(25303, "Golden Pineapple Slice", "Fruits"),
        new GameIconItem(25319, "Cloud Banana", "Fruits"),
        new GameIconItem(25323, "Coconut", "Fruits"),
        new GameIconItem(25016, "Galago Mint Sprig", "Herbs & Spices"),
        new GameIconItem(25019, "Cinnamon Stick", "Herbs & Spices"),
        new GameIconItem(25102, "Golden Honey Drizzle", "Sweets")
    };

    // Common drinking vessels for procedural painting
    public static readonly string[] GlassShapes = new string[]
    {
        "Highball",
        "Martini",
        "Hurricane",
        "Goblet",
        "Wine",
        "Mug",
        "Lowball",
        "Shot"
    };
}
