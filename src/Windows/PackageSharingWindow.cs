/*
 * Shows a two-tab window for moving drink recipes in and out of the configuration as JSON
 * packages. On the export side, recipes are picked by Id, wrapped in a DrinkPackage and then
 * either written through a save-file dialog callback or serialized to the clipboard. On the import
 * side, a package is loaded from a file or the clipboard, its recipes are picked by list index,
 * and the chosen ones go to DrinkPackageService.ImportRecipes with the chosen duplicate mode.
 * Dialog callbacks and button handlers only change fields here: status text and colour, the loaded
 * package and the selection sets. Draw reads those fields back on later frames. After a successful
 * import, the export selection is rebuilt so that it covers every recipe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Dalamud.Interface.Colors;
using Dalamud.Interface.ImGuiFileDialog;
using Dalamud.Interface.Windowing;
using Dalamud.Bindings.ImGui;
using BartenderHelper.Models;
using BartenderHelper.Services;

namespace BartenderHelper.Windows;

public class PackageSharingWindow : Window, IDisposable
{
    /// <summary>
    /// Shared recipe store: the export list reads it, the import duplicate check reads it, and
    /// ImportRecipes is given it to add to.
    /// </summary>
    private readonly Configuration configuration;
    /// <summary>
    /// Handles both the save and open dialogs; their results arrive later through the callbacks
    /// passed in TriggerExportToFile and TriggerBrowseImportFile, not during the click.
    /// </summary>
    private readonly FileDialogManager fileDialogManager;

    // Export tab state
    private string exportPackageName = "My Drink Collection";
    private string exportAuthor = "Alex Rivers";
    private string exportDescription = string.Empty;
    private string exportSearchQuery = string.Empty;
    /// <summary>
    /// Export picks are keyed by recipe Id, not position, so they still hold if the recipe list
    /// changes order; Ids that no longer match a recipe are ignored when counting and exporting.
    /// </summary>
    private readonly HashSet<Guid> selectedExportRecipeIds = new();
    /// <summary>
    /// Message shown beside the export buttons; it is empty until the first export attempt and
    /// keeps its last value until the next one.
    /// </summary>
    private string exportStatus = string.Empty;
    private Vector4 exportStatusColor = ImGuiColors.DalamudWhite;

    // Import tab state
    private string importFilePath = string.Empty;
    /// <summary>
    /// Stays null until a file or clipboard load succeeds; both loaders only assign it a package
    /// with at least one recipe, and a failed load leaves the previous package in place.
    /// </summary>
    private DrinkPackage? loadedPackage = null;
    /// <summary>
    /// Positions in loadedPackage.Recipes, not Ids, because imported recipes are matched by order;
    /// the set is cleared and refilled whenever a new package replaces the old one.
    /// </summary>
    private readonly HashSet<int> selectedImportIndices = new();
    /// <summary>
    /// Starts at SkipExisting, so an import leaves local recipes untouched unless the user picks
    /// another radio button.
    /// </summary>
    private ImportDuplicateMode importDuplicateMode = ImportDuplicateMode.SkipExisting;
    private string importStatus = string.Empty;
    private Vector4 importStatusColor = ImGuiColors.DalamudWhite;

    /// <summary>
    /// The text after "###" is the ImGui window ID, so the visible title before it can change
    /// without losing the window's saved position and size.
    /// </summary>
    public PackageSharingWindow(Configuration configuration, FileDialogManager fileDialogManager)
        : base("BartenderHelper — Drink Package Sharing (Import & Export)###BartenderHelperPackageSharingWindow")
    {
        this.configuration = configuration;
        this.fileDialogManager = fileDialogManager;

        this.SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(650f, 520f),
            MaximumSize = new Vector2(1100f, 900f)
        };

        this.Size = new Vector2(750f, 600f);
        // FirstUseEver applies the 750x600 size only when ImGui has no saved size for this window;
        // after that the user's own size is kept.
        this.SizeCondition = ImGuiCond.FirstUseEver;

        // By default select all drinks for export so you can fast export everything.
        SelectAllExportRecipes();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Clears the set and adds the Id of each recipe present right now, so recipes added later are
    /// only included once this runs again; the constructor and a successful PerformImport both call
    /// it.
    /// </summary>
    public void SelectAllExportRecipes()
    {
        selectedExportRecipeIds.Clear();
        foreach (var r in configuration.Recipes)
        {
            selectedExportRecipeIds.Add(r.Id);
        }
    }

    public override void Draw()
    {
        // The using declaration keeps the pushed theme in force for the whole Draw call and
        // releases it when the method returns.
        using var theme = ThemeApplier.PushTheme(configuration.SelectedTheme);

        ImGui.TextColored(ImGuiColors.DalamudOrange, "Drink Package Manager");
        ImGui.SameLine();
        ImGui.TextDisabled("— Export and import customized drink collections without exposing private files.");
        ImGui.Separator();

        // ImGui needs EndTabItem only when BeginTabItem returned true, and EndTabBar only when
        // BeginTabBar did, which is why each End call sits inside its if.
        if (ImGui.BeginTabBar("PackageSharingTabBar"))
        {
            if (ImGui.BeginTabItem("📦 Export Package"))
            {
                DrawExportTab();
                ImGui.EndTabItem();
            }

            if (ImGui.BeginTabItem("📥 Import Package"))
            {
                DrawImportTab();
                ImGui.EndTabItem();
            }

            ImGui.EndTabBar();
        }
    }

    private void DrawExportTab()
    {
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "1. Package Details");

        ImGui.SetNextItemWidth(350f);
        // The numbers passed to InputText are the maximum text lengths: 80 for the name, 50 for
        // the author and 200 for the description.
        ImGui.InputText("Package Name", ref exportPackageName, 80);

        ImGui.SetNextItemWidth(250f);
        ImGui.InputText("Author", ref exportAuthor, 50);

        // Makes the description box fill the remaining width, minus 100 pixels left for its label.
        ImGui.SetNextItemWidth(ImGui.GetContentRegionAvail().X - 100f);
        ImGui.InputText("Description", ref exportDescription, 200);

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "2. Select Drinks to Include in Package");

        // Adds every current Id on top of what is already selected, so earlier picks are never
        // removed here.
        if (ImGui.Button("Select All")) {
            foreach (var r in configuration.Recipes) {
                selectedExportRecipeIds.Add(r.Id);
            }
        }

        ImGui.SameLine();

        if (ImGui.Button("Deselect All")) {
            selectedExportRecipeIds.Clear();
        }

        ImGui.SameLine();
        ImGui.TextDisabled("|");
        ImGui.SameLine();

        ImGui.SetNextItemWidth(150f);
        // Selecting a tag is additive: every recipe with that tag (compared case-insensitively) is
        // added, and nothing is deselected. Recipes with a null Tags list are skipped.
        if (ImGui.BeginCombo("##SelectByTagCombo", "Select by Tag...")) {
            foreach (var tag in configuration.CustomTags) {
                if (ImGui.Selectable($"Check Tag: {tag}")) {
                    foreach (var r in configuration.Recipes) {
                        if (r.Tags != null && r.Tags.Any(t => t.Equals(tag, StringComparison.OrdinalIgnoreCase))) {
                            selectedExportRecipeIds.Add(r.Id);
                        }
                    }
                }
            }
            ImGui.EndCombo();
        }

        ImGui.SameLine();

        ImGui.SetNextItemWidth(150f);
        // Works like the tag combo but matches the recipe Category case-insensitively, again only
        // adding to the selection.
        if (ImGui.BeginCombo("##SelectByCategoryCombo", "Select by Category...")) {
            foreach (var category in configuration.Categories) {
                if (ImGui.Selectable($"Check Category: {category}")) {
                    foreach (var r in configuration.Recipes) {
                        if (r.Category.Equals(category, StringComparison.OrdinalIgnoreCase)) {
                            selectedExportRecipeIds.Add(r.Id);
                        }
                    }
                }
            }
            ImGui.EndCombo();
        }

        ImGui.SameLine();

        ImGui.SetNextItemWidth(160f);
        ImGui.InputTextWithHint("##FilterExport", "Search...", ref exportSearchQuery, 50);

        // Counts only selected Ids that still match a recipe, so stale Ids left in the set do not
        // raise the total; for example, 2 of 3 recipes selected reads "Selected: 2 of 3 drinks".
        int selectedCount = configuration.Recipes.Count(r => selectedExportRecipeIds.Contains(r.Id));
        ImGui.TextColored(ImGuiColors.ParsedGold, $"Selected: {selectedCount} of {configuration.Recipes.Count} drinks");

        // Leaves 75 pixels under the list for the separator and the button row, but never lets the
        // list drop below 120 pixels in height.
        float listHeight = ImGui.GetContentRegionAvail().Y - 75f;
        // EndChild is called whether or not BeginChild returned true, which is the ImGui rule for
        // child windows.
        if (ImGui.BeginChild("ExportDrinkListChild", new Vector2(0, Math.Max(120f, listHeight)), true))
        {
            if (ImGui.BeginTable("ExportRecipeTable", 5, ImGuiTableFlags.Borders | ImGuiTableFlags.RowBg | ImGuiTableFlags.Resizable))
            {
                ImGui.TableSetupColumn("Export", ImGuiTableColumnFlags.WidthFixed, 40f);
                ImGui.TableSetupColumn("Drink Name", ImGuiTableColumnFlags.DefaultSort, 2f);
                ImGui.TableSetupColumn("Category", ImGuiTableColumnFlags.WidthFixed, 90f);
                ImGui.TableSetupColumn("Tags", ImGuiTableColumnFlags.DefaultSort, 1.5f);
                ImGui.TableSetupColumn("Steps", ImGuiTableColumnFlags.WidthFixed, 50f);
                ImGui.TableHeadersRow();

                for (int i = 0; i < configuration.Recipes.Count; i++)
                {
                    var recipe = configuration.Recipes[i];

                    // The search only hides rows from view; hidden recipes that are still selected
                    // remain in the count and are still exported.
                    if (!string.IsNullOrWhiteSpace(exportSearchQuery))
                    {
                        // A row matches when the query appears, case-insensitively, in the name,
                        // the category or any tag.
                        bool match = recipe.Name.Contains(exportSearchQuery, StringComparison.OrdinalIgnoreCase) ||
                                     recipe.Category.Contains(exportSearchQuery, StringComparison.OrdinalIgnoreCase) ||
                                     recipe.Tags.Any(t => t.Contains(exportSearchQuery, StringComparison.OrdinalIgnoreCase));
                        
                        if (!match) continue;
                    }

                    ImGui.TableNextRow();

                    ImGui.TableSetColumnIndex(0);
                    bool isChecked = selectedExportRecipeIds.Contains(recipe.Id);
                    // The text after "##" is a hidden per-recipe ID, so every checkbox is distinct
                    // even though none shows a label.
                    if (ImGui.Checkbox($"##Export_{recipe.Id}", ref isChecked))
                    {
                        if (isChecked) {
                            selectedExportRecipeIds.Add(recipe.Id);
                        } else {
                            selectedExportRecipeIds.Remove(recipe.Id);
                        }
                    }

                    ImGui.TableSetColumnIndex(1);
                    ImGui.TextUnformatted(recipe.Name);

                    ImGui.TableSetColumnIndex(2);
                    ImGui.TextDisabled(recipe.Category);

                    ImGui.TableSetColumnIndex(3);
                    ImGui.TextDisabled(string.Join(", ", recipe.Tags));

                    ImGui.TableSetColumnIndex(4);
                    ImGui.TextUnformatted(recipe.Steps.Count.ToString());
                }
                ImGui.EndTable();
            }
        }
        ImGui.EndChild();

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        // This colour applies only to the file-export button; the matching PopStyleColor comes
        // straight after it, so the clipboard button keeps the theme colour.
        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.18f, 0.45f, 0.22f, 1.0f));
        if (ImGui.Button("💾 Export to JSON File...", new Vector2(190f, 30f)))
        {
            TriggerExportToFile();
        }
        ImGui.PopStyleColor();

        ImGui.SameLine();

        if (ImGui.Button("📋 Copy Package to Clipboard", new Vector2(210f, 30f)))
        {
            TriggerExportToClipboard();
        }

        if (!string.IsNullOrEmpty(exportStatus))
        {
            ImGui.SameLine();
            ImGui.TextColored(exportStatusColor, exportStatus);
        }
    }

    private void TriggerExportToFile()
    {
        // Takes the selection at click time, keeping configuration order; later changes to the
        // selection do not affect this export.
        var selectedRecipes = configuration.Recipes.Where(r => selectedExportRecipeIds.Contains(r.Id)).ToList();
        if (selectedRecipes.Count == 0)
        {
            exportStatus = "❌ No drinks selected to export!";
            exportStatusColor = ImGuiColors.DalamudRed;
            return;
        }

        // Splits the package name at each character not allowed in file names, joins the pieces
        // with "_" and turns spaces into "_"; for example, "Cola/Lime Mix" becomes
        // "Cola_Lime_Mix". This is only the dialog's suggested file name; PackageName keeps the
        // raw text.
        string sanitizedName = string.Join("_", exportPackageName.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_");
        // An empty package name yields an empty string after the split and join, so "DrinkPackage"
        // is suggested instead.
        if (string.IsNullOrWhiteSpace(sanitizedName)) {
            sanitizedName = "DrinkPackage";
        }

        // The package is built before the dialog opens and captured by the callback, so it holds
        // the name, author and description as they were at click time.
        var package = new DrinkPackage
        {
            Version = 1,
            PackageName = exportPackageName,
            Description = exportDescription,
            Author = exportAuthor,
            ExportedAt = DateTime.UtcNow,
            Recipes = selectedRecipes
        };

        // The callback runs on a later frame once the user confirms or cancels, so any status text
        // is set at that point, not during the button click.
        fileDialogManager.SaveFileDialog(
            "Export Drink Package File",
            "JSON File (*.json){.json}",
            sanitizedName,
            ".json",
            (bool success, string path) =>
            {
                // A cancelled dialog or an empty path does nothing, so the status text keeps its
                // previous message.
                if (success && !string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        // Adds ".json" when the chosen name lacks it, checking case-insensitively,
                        // so "pack.JSON" is kept as it is and "pack" becomes "pack.json".
                        if (!path.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) {
                            path += ".json";
                        }
                        DrinkPackageService.ExportToFile(path, package);
                        // The count comes from the selection captured at click time, which is the
                        // same list stored in package.Recipes.
                        exportStatus = $"✅ Successfully exported {selectedRecipes.Count} drinks to {Path.GetFileName(path)}!";
                        exportStatusColor = ImGuiColors.HealerGreen;
                    }
                    catch (Exception ex)
                    {
                        exportStatus = $"❌ Error saving package: {ex.Message}";
                        exportStatusColor = ImGuiColors.DalamudRed;
                    }
                }
            }
        );
    }

    /// <summary>
    /// Builds the same package as the file export, but serializes it at once and puts the text on
    /// the clipboard instead of writing a file.
    /// </summary>
    private void TriggerExportToClipboard()
    {
        var selectedRecipes = configuration.Recipes.Where(r => selectedExportRecipeIds.Contains(r.Id)).ToList();
        if (selectedRecipes.Count == 0)
        {
            exportStatus = "❌ No drinks selected to export!";
            exportStatusColor = ImGuiColors.DalamudRed;
            return;
        }

        // A failure in building, serializing or setting the clipboard is caught and shown as the
        // export status rather than escaping Draw.
        try
        {
            var package = new DrinkPackage
            {
                Version = 1,
                PackageName = exportPackageName,
                Description = exportDescription,
                Author = exportAuthor,
                ExportedAt = DateTime.UtcNow,
                Recipes = selectedRecipes
            };

            string rawJson = DrinkPackageService.SerializePackage(package);
            ImGui.SetClipboardText(rawJson);

            exportStatus = $"✅ Copied package with {selectedRecipes.Count} drinks to clipboard!";
            exportStatusColor = ImGuiColors.HealerGreen;
        }
        catch (Exception ex)
        {
            exportStatus = $"❌ Error copying package: {ex.Message}";
            exportStatusColor = ImGuiColors.DalamudRed;
        }
    }

    /// <summary>
    /// The import tab has two modes. With no usable package it shows guidance and stops; otherwise
    /// it shows package details, the duplicate mode, the selectable recipe list and the import
    /// button.
    /// </summary>
    private void DrawImportTab()
    {
        ImGui.Spacing();

        ImGui.TextColored(ImGuiColors.DalamudYellow, "1. Load Package Source");

        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.2f, 0.4f, 0.65f, 1.0f));
        if (ImGui.Button("📂 Browse JSON File...", new Vector2(170f, 30f)))
        {
            TriggerBrowseImportFile();
        }
        ImGui.PopStyleColor();

        ImGui.SameLine();

        if (ImGui.Button("📋 Paste from Clipboard", new Vector2(180f, 30f)))
        {
            TriggerPasteFromClipboard();
        }

        if (!string.IsNullOrEmpty(importFilePath))
        {
            ImGui.SameLine();
            ImGui.TextDisabled($"File: {Path.GetFileName(importFilePath)}");
        }

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        // Both loaders refuse packages with no recipes, so this path usually means nothing has
        // been loaded yet; the status line is still drawn so a load error stays visible.
        if (loadedPackage == null || loadedPackage.Recipes.Count == 0)
        {
            if (ImGui.BeginChild("ImportEmptyPlaceholder", new Vector2(0, 180f), true))
            {
                ImGui.Spacing();
                ImGui.Spacing();
                ImGui.TextColored(ImGuiColors.DalamudOrange, "No package currently loaded.");
                ImGui.Spacing();
                ImGui.TextDisabled("• Click 'Browse JSON File...' to select an exported .json drink package.");
                ImGui.TextDisabled("• Or click 'Paste from Clipboard' if a colleague or friend sent you drink package JSON text.");
                ImGui.Spacing();
                ImGui.TextDisabled("You will be able to review each drink, toggle which ones to include, and select duplicate resolution before importing.");
            }
            ImGui.EndChild();

            if (!string.IsNullOrEmpty(importStatus))
            {
                ImGui.Spacing();
                ImGui.TextColored(importStatusColor, importStatus);
            }
            // Returning early skips everything below, which reads loadedPackage.Recipes.
            return;
        }

        ImGui.TextColored(ImGuiColors.DalamudYellow, "2. Package Information");
        ImGui.TextColored(ImGuiColors.ParsedGold, $"Package: {loadedPackage.PackageName}");
        // SameLine with a spacing of 20 keeps the name, the optional author and the export time on
        // one row with even gaps.
        ImGui.SameLine(0f, 20f);
        if (!string.IsNullOrWhiteSpace(loadedPackage.Author))
        {
            ImGui.TextDisabled($"Author: {loadedPackage.Author}");
            ImGui.SameLine(0f, 20f);
        }
        // ExportedAt is shown in local time with a minutes-precision format.
        ImGui.TextDisabled($"Exported: {loadedPackage.ExportedAt.ToLocalTime():yyyy-MM-dd HH:mm}");
        
        if (!string.IsNullOrWhiteSpace(loadedPackage.Description))
        {
            ImGui.TextDisabled($"Note: {loadedPackage.Description}");
        }

        ImGui.Spacing();
        ImGui.TextColored(ImGuiColors.DalamudYellow, "3. Duplicate Handling Strategy:");
        ImGui.SameLine();

        // ImGui radio buttons are stateless; each shows as selected when it matches
        // importDuplicateMode, and clicking one assigns its value.
        if (ImGui.RadioButton("Skip Existing", importDuplicateMode == ImportDuplicateMode.SkipExisting))
        {
            importDuplicateMode = ImportDuplicateMode.SkipExisting;
        }
        ImGui.SameLine();
        if (ImGui.RadioButton("Overwrite", importDuplicateMode == ImportDuplicateMode.Overwrite))
        {
            importDuplicateMode = ImportDuplicateMode.Overwrite;
        }
        ImGui.SameLine();
        if (ImGui.RadioButton("Keep Both (Add Copy)", importDuplicateMode == ImportDuplicateMode.KeepBoth))
        {
            importDuplicateMode = ImportDuplicateMode.KeepBoth;
        }

        ImGui.Spacing();

        // Adds every index from 0 to Count-1, so after this the set matches the whole package.
        if (ImGui.Button("Select All##Import"))
        {
            for (int i = 0; i < loadedPackage.Recipes.Count; i++) {
                selectedImportIndices.Add(i);
            }
        }

        ImGui.SameLine();

        if (ImGui.Button("Deselect All##Import"))
        {
            selectedImportIndices.Clear();
        }

        // Equals the set size, which matches the number of valid rows because indices are only
        // ever added from 0 to Count-1 of the current package.
        int selectedCount = selectedImportIndices.Count;
        ImGui.SameLine();
        ImGui.TextColored(ImGuiColors.ParsedGold, $"Selected: {selectedCount} of {loadedPackage.Recipes.Count} drinks");

        float listHeight = ImGui.GetContentRegionAvail().Y - 75f;
        if (ImGui.BeginChild("ImportDrinkListChild", new Vector2(0, Math.Max(120f, listHeight)), true))
        {
            if (ImGui.BeginTable("ImportRecipeTable", 5, ImGuiTableFlags.Borders | ImGuiTableFlags.RowBg | ImGuiTableFlags.Resizable))
            {
                ImGui.TableSetupColumn("Import", ImGuiTableColumnFlags.WidthFixed, 40f);
                ImGui.TableSetupColumn("Drink Name", ImGuiTableColumnFlags.DefaultSort, 2f);
                ImGui.TableSetupColumn("Status", ImGuiTableColumnFlags.WidthFixed, 110f);
                ImGui.TableSetupColumn("Category", ImGuiTableColumnFlags.WidthFixed, 90f);
                ImGui.TableSetupColumn("Tags", ImGuiTableColumnFlags.DefaultSort, 1.5f);
                ImGui.TableHeadersRow();

                for (int i = 0; i < loadedPackage.Recipes.Count; i++)
                {
                    var recipe = loadedPackage.Recipes[i];

                    // The status column flags a recipe as existing when any local recipe has the
                    // same name, compared case-insensitively. This runs for every row on every
                    // frame, and because the package stays loaded after an import, its rows switch
                    // to "Exists locally" on the next frame.
                    bool exists = configuration.Recipes.Any(local => local.Name.Equals(recipe.Name, StringComparison.OrdinalIgnoreCase));

                    ImGui.TableNextRow();

                    ImGui.TableSetColumnIndex(0);
                    bool isChecked = selectedImportIndices.Contains(i);
                    // The hidden ID uses the row index, matching the index-based selection set.
                    if (ImGui.Checkbox($"##ImportItem_{i}", ref isChecked))
                    {
                        if (isChecked) {
                            selectedImportIndices.Add(i);
                        } else {
                            selectedImportIndices.Remove(i);
                        }
                    }

                    ImGui.TableSetColumnIndex(1);
                    ImGui.TextUnformatted(recipe.Name);

                    ImGui.TableSetColumnIndex(2);
                    if (exists) {
                        ImGui.TextColored(ImGuiColors.DalamudOrange, "⚠\uFE0F Exists locally");
                    } else {
                        ImGui.TextColored(ImGuiColors.HealerGreen, "✨ New drink");
                    }

                    ImGui.TableSetColumnIndex(3);
                    ImGui.TextDisabled(recipe.Category);

                    ImGui.TableSetColumnIndex(4);
                    ImGui.TextDisabled(string.Join(", ", recipe.Tags));
                }
                ImGui.EndTable();
            }
        }
        ImGui.EndChild();

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        ImGui.PushStyleColor(ImGuiCol.Button, new Vector4(0.18f, 0.45f, 0.22f, 1.0f));
        // The label shows the count taken above, so it always agrees with the "Selected" text on
        // the same frame.
        if (ImGui.Button($"📥 Import Selected Drinks ({selectedCount})", new Vector2(230f, 30f)))
        {
            PerformImport();
        }
        ImGui.PopStyleColor();

        if (!string.IsNullOrEmpty(importStatus))
        {
            ImGui.SameLine();
            ImGui.TextColored(importStatusColor, importStatus);
        }
    }

    /// <summary>
    /// Opens the file picker; the callback runs on a later frame and replaces the loaded package
    /// only when the file yields at least one recipe.
    /// </summary>
    private void TriggerBrowseImportFile()
    {
        fileDialogManager.OpenFileDialog(
            "Select Drink Package File",
            "JSON File (*.json){.json}",
            (bool success, string path) =>
            {
                if (success && !string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        // Any exception thrown while loading is caught below and shown as the
                        // import status; a null or empty result gives a generic failure message
                        // instead.
                        var pkg = DrinkPackageService.LoadFromFile(path);
                        if (pkg != null && pkg.Recipes != null && pkg.Recipes.Count > 0)
                        {
                            // A new package replaces the old one, its path is remembered for the
                            // "File:" label, and its selection is reset so that every recipe is
                            // checked.
                            loadedPackage = pkg;
                            importFilePath = path;
                            selectedImportIndices.Clear();
                            for (int i = 0; i < pkg.Recipes.Count; i++) {
                                selectedImportIndices.Add(i);
                            }

                            importStatus = $"✅ Loaded package '{pkg.PackageName}' with {pkg.Recipes.Count} drinks.";
                            importStatusColor = ImGuiColors.HealerGreen;
                        }
                        else
                        {
                            importStatus = "❌ Failed to read valid drink package from file.";
                            importStatusColor = ImGuiColors.DalamudRed;
                        }
                    }
                    catch (Exception ex)
                    {
                        importStatus = $"❌ Error loading file: {ex.Message}";
                        importStatusColor = ImGuiColors.DalamudRed;
                    }
                }
            }
        );
    }

    /// <summary>
    /// Reads the whole clipboard as package JSON, synchronously and with no dialog.
    /// </summary>
    private void TriggerPasteFromClipboard()
    {
        try
        {
            string raw = ImGui.GetClipboardText();
            // Stops before parsing when the clipboard is empty or whitespace, leaving any loaded
            // package in place.
            if (string.IsNullOrWhiteSpace(raw))
            {
                importStatus = "❌ Clipboard is empty!";
                importStatusColor = ImGuiColors.DalamudRed;
                return;
            }

            var pkg = DrinkPackageService.DeserializePackage(raw);
            if (pkg != null && pkg.Recipes != null && pkg.Recipes.Count > 0)
            {
                loadedPackage = pkg;
                // Clearing the path hides the "File:" label, since this package did not come from
                // a file.
                importFilePath = string.Empty;
                selectedImportIndices.Clear();
                // As with a file load, every recipe in the new package starts selected.
                for (int i = 0; i < pkg.Recipes.Count; i++) {
                    selectedImportIndices.Add(i);
                }

                importStatus = $"✅ Loaded package '{pkg.PackageName}' from clipboard ({pkg.Recipes.Count} drinks).";
                importStatusColor = ImGuiColors.HealerGreen;
            }
            else
            {
                importStatus = "❌ Clipboard content is not a valid drink package or recipe JSON.";
                importStatusColor = ImGuiColors.DalamudRed;
            }
        }
        catch (Exception ex)
        {
            importStatus = $"❌ Error parsing clipboard: {ex.Message}";
            importStatusColor = ImGuiColors.DalamudRed;
        }
    }

    /// <summary>
    /// Gathers the selected package recipes and passes them to DrinkPackageService.ImportRecipes,
    /// then reports the counts it returns.
    /// </summary>
    private void PerformImport()
    {
        if (loadedPackage == null || selectedImportIndices.Count == 0)
        {
            importStatus = "❌ No drinks selected to import!";
            importStatusColor = ImGuiColors.DalamudRed;
            return;
        }

        var recipesToImport = new List<Recipe>();
        // Recipes are gathered in the set's enumeration order, which need not match their order in
        // the package; indices outside the current package are skipped.
        foreach (int i in selectedImportIndices)
        {
            if (i >= 0 && i < loadedPackage.Recipes.Count)
            {
                recipesToImport.Add(loadedPackage.Recipes[i]);
            }
        }

        try
        {
            // Duplicate handling is decided by the service according to importDuplicateMode; this
            // method only shows the three counts it returns.
            var result = DrinkPackageService.ImportRecipes(configuration, recipesToImport, importDuplicateMode);
            importStatus = $"✅ Done! Imported: {result.ImportedCount} | Overwritten: {result.OverwrittenCount} | Skipped: {result.SkippedCount}";
            // After a successful import, the export selection is reset to every recipe, so any
            // manual export picks made before are discarded.
            importStatusColor = ImGuiColors.HealerGreen;

            // Re-initialize export selection list to reflect new recipes
            SelectAllExportRecipes();
        }
        catch (Exception ex)
        {
            // A failed import leaves the loaded package and its selection as they were, so the
            // user can change the mode and try again.
            importStatus = $"❌ Import error: {ex.Message}";
            importStatusColor = ImGuiColors.DalamudRed;
        }
    }
}
