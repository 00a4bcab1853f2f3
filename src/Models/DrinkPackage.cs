/*
 * Holds a versioned, named bundle of recipes with description, author and a UTC export time; new
 * packages start at version 1 with no recipes.
 */
using System;
using System.Collections.Generic;

namespace BartenderHelper.Models;

public class DrinkPackage
{
    public int Version { get; set; } = 1;
    public string PackageName { get; set; } = "Drink Collection";
    public string Description { get; set; } = string.Empty;
    public string Author { get; set; } = string.Empty;
    public DateTime ExportedAt { get; set; } = DateTime.UtcNow;
    public List<Recipe> Recipes { get; set; } = new();
}
