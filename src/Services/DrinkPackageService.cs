/*
 * Moves recipes between the plugin configuration and shareable JSON packages. Export clones each
 * recipe, zeroes its serve counters and writes an indented package. Import reads a file or a
 * string and accepts a full package, a bare recipe array or a single recipe object, trying them in
 * that order. ImportRecipes then merges the recipes into Configuration by trimmed,
 * case-insensitive name according to the duplicate mode, and registers their categories and tags.
 * It then tidies both lists and saves once at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BartenderHelper.Models;

namespace BartenderHelper.Services;

/// <summary>
/// Each recipe that is handled adds exactly one message. A recipe skipped for a null or blank name
/// adds neither a count nor a message.
/// </summary>
public class ImportResult
{
    public int ImportedCount { get; set; }
    public int SkippedCount { get; set; }
    public int OverwrittenCount { get; set; }
    public List<string> Messages { get; set; } = new();
}

public static class DrinkPackageService
{
    /// <summary>
    /// Reading and writing share these options. Case-insensitive property names let JSON whose keys
    /// are cased differently still bind.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// The caller's recipes are never changed, because counters are zeroed on the clones. A blank
    /// PackageName becomes "Drink Collection", and the other text fields are trimmed, with null
    /// turned into empty. ExportedAt is always the time of this call.
    /// </summary>
    public static string SerializePackage(DrinkPackage package)
    {
        // Clear stats before sharing for a clean import state
        List<Recipe> sanitizedRecipes = new List<Recipe>();
        foreach (var r in package.Recipes)
        {
            Recipe sanitized = r.Clone();
            // Clone names the copy "... (Copy)"; the exported recipe keeps its own name.
            sanitized.Name = r.Name;
            sanitized.TimesServed = 0;
            sanitized.LifetimeTimesServed = 0;
            sanitizedRecipes.Add(sanitized);
        }

        var exportPackage = new DrinkPackage
        {
            Version = package.Version,
            PackageName = string.IsNullOrWhiteSpace(package.PackageName) ? "Drink Collection" : package.PackageName.Trim(),
            Description = package.Description?.Trim() ?? string.Empty,
            Author = package.Author?.Trim() ?? string.Empty,
            ExportedAt = DateTime.UtcNow,
            Recipes = sanitizedRecipes
        };

        return JsonSerializer.Serialize(exportPackage, JsonOptions);
    }

    /// <summary>
    /// A bare file name has no directory part, so no directory is created. An existing file at the
    /// path is replaced.
    /// </summary>
    public static void ExportToFile(string filePath, DrinkPackage package)
    {
        string json = SerializePackage(package);
        string? dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllText(filePath, json);
    }

    /// <summary>
    /// Blank input returns null at once. A package counts only if it has at least one recipe, so an
    /// empty package falls through to the other two forms. A recipe array gets a placeholder
    /// package. A single recipe counts only with a non-blank name, and lends that name and its
    /// description to the package. Returns null when no form fits.
    /// </summary>
    public static DrinkPackage? DeserializePackage(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;

        try
        {
            // Try deserializing as typical DrinkPackage wrapper first
            var package = TryDeserialize<DrinkPackage>(json);
            // TryDeserialize already turns JsonException into null, so the outer catch sees only
            // other exceptions.
            if (package != null && package.Recipes != null && package.Recipes.Count > 0)
            {
                return package;
            }

            // Fallback 1: Is it an array of Recipes directly?
            var recipeList = TryDeserialize<List<Recipe>>(json);
            if (recipeList != null && recipeList.Count > 0)
            {
                return new DrinkPackage
                {
                    Version = 1,
                    PackageName = "Imported Recipes",
                    Description = "Imported from recipe list",
                    Author = "Unknown",
                    ExportedAt = DateTime.UtcNow,
                    Recipes = recipeList
                };
            }

            // Fallback 2: Is it a single Recipe JSON directly?
            var singleRecipe = TryDeserialize<Recipe>(json);
            if (singleRecipe != null && !string.IsNullOrWhiteSpace(singleRecipe.Name))
            {
                return new DrinkPackage
                {
                    Version = 1,
                    PackageName = singleRecipe.Name,
                    Description = singleRecipe.Description,
                    Author = "Unknown",
                    ExportedAt = DateTime.UtcNow,
                    Recipes = new List<Recipe> { singleRecipe }
                };
            }
        }
        catch
        {
            // Invalid JSON
            return null;
        }

        return null;
    }

    /// <summary>
    /// Null for JSON that is invalid or not of the form T, so each form in DeserializePackage is
    /// tried in turn.
    /// </summary>
    private static T? TryDeserialize<T>(string json) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A missing file gives null rather than an exception. Errors while reading an existing file
    /// are not caught here.
    /// </summary>
    public static DrinkPackage? LoadFromFile(string filePath)
    {
        if (!File.Exists(filePath)) return null;
        string json = File.ReadAllText(filePath);
        return DeserializePackage(json);
    }

    /// <summary>
    /// Each incoming name is trimmed and compared with existing names case-insensitively, so "
    /// mojito" matches "Mojito". Recipes added earlier in the same call are already in
    /// config.Recipes, so a later duplicate within the batch is treated like an existing recipe.
    /// KeepBoth turns "Mojito" into "Mojito (Imported)". Every newly added entry gets a fresh Guid
    /// and zeroed counters.
    /// </summary>
    public static ImportResult ImportRecipes(Configuration config, IEnumerable<Recipe> recipesToImport, ImportDuplicateMode mode)
    {
        var result = new ImportResult();
        // Null inputs return an empty result without saving.
        if (config == null || recipesToImport == null) return result;

        foreach (var recipe in recipesToImport)
        {
            if (recipe == null || string.IsNullOrWhiteSpace(recipe.Name)) continue;

            string targetName = recipe.Name.Trim();
            int existingIndex = config.Recipes.FindIndex(r => r.Name.Equals(targetName, StringComparison.OrdinalIgnoreCase));

            if (existingIndex >= 0)
            {
                // Duplicate detected
                switch (mode)
                {
                    case ImportDuplicateMode.SkipExisting:
                        result.SkippedCount++;
                        result.Messages.Add($"Skipped '{targetName}' (Already exists)");
                        continue;

                    case ImportDuplicateMode.Overwrite:
                        {
                            Recipe imported = recipe.Clone();
                            // Keeping the Id and the list index replaces the content while the
                            // entry stays where it was.
                            imported.Id = config.Recipes[existingIndex].Id; // Preserve local GUID
                            imported.Name = targetName;
                            imported.TimesServed = 0; // Reset local session stats
                            imported.LifetimeTimesServed = config.Recipes[existingIndex].LifetimeTimesServed; // Keep local lifetime stats

                            config.Recipes[existingIndex] = imported;
                            result.OverwrittenCount++;
                            result.Messages.Add($"Updated '{targetName}' (Overwritten)");

                            // Ensure categories/tags exist
                            AddCategoriesAndTags(config, imported);
                            continue;
                        }

                    case ImportDuplicateMode.KeepBoth:
                        targetName = targetName + " (Imported)";
                        break;
                }
            }

            // Add new recipe (either first time, or modified duplicate name)
            Recipe newRecipe = recipe.Clone();
            newRecipe.Id = Guid.NewGuid();
            newRecipe.Name = targetName;
            newRecipe.TimesServed = 0;
            newRecipe.LifetimeTimesServed = 0;

            config.Recipes.Add(newRecipe);
            result.ImportedCount++;
            result.Messages.Add($"Imported '{targetName}'");

            // Ensure categories/tags exist
            AddCategoriesAndTags(config, newRecipe);
        }

        // The clean-up calls and Save run once after the loop, even when nothing was imported.
        config.EnsureCleanCategories();
        config.EnsureCleanTags();
        config.Save();
        return result;
    }

    /// <summary>
    /// Adds the trimmed category and each non-blank trimmed tag only when no entry matches
    /// case-insensitively, so "Sour" is not added beside "sour".
    /// </summary>
    private static void AddCategoriesAndTags(Configuration config, Recipe recipe)
    {
        if (!string.IsNullOrWhiteSpace(recipe.Category))
        {
            if (!config.Categories.Any(c => c.Equals(recipe.Category.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                config.Categories.Add(recipe.Category.Trim());
            }
        }

        if (recipe.Tags != null)
        {
            foreach (var tag in recipe.Tags)
            {
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    if (!config.CustomTags.Any(t => t.Equals(tag.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        config.CustomTags.Add(tag.Trim());
                    }
                }
            }
        }
    }
}
