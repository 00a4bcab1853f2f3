/*
 * Drives the bartender plugin end to end with xUnit. Each test gets a fresh BarSession, feeds it
 * the lines a user would produce (slash commands, the host's settings and main buttons, and click,
 * rclick, type, drag, wait and clipboard actions), then checks the screen text, the chat lines
 * sent and the Configuration objects. When several widgets share a label, Number and All pick one,
 * and the result is interpolated back into click, type and drag lines. Many expected values come
 * from the default data: four recipes, with Gridanian Herbal Tea priced at 3,500 gil.
 */
using System;
using System.IO;
using System.Linq;
using BartenderHelper.Models;
using BartenderHelper.Services;
using Dalamud.Bindings.ImGui;
using Dalamud.Plugin;
using Xunit;

namespace BartenderHelper.Tests;

/// <summary>One test a job, through the plugin as the example host loads it and a user's typed lines.</summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from its own session and
    /// defaults; Dispose below releases it afterwards.
    /// </summary>
    private readonly BarSession s = new();

    public void Dispose() => s.Dispose();

    /// <summary>
    /// Single throws if no recipe or more than one recipe has the name, so a rename or duplicate
    /// that leaves two matches fails the test here.
    /// </summary>
    private Recipe Drink(string name) => s.Config.Recipes.Single(r => r.Name == name);

    /// <summary>The drinks whose cards the gallery shows.</summary>
    private string[] Cards() => s.Config.Recipes.Select(r => r.Name).Where(n => s.Screen.Contains("\n    " + n + "\n")).ToArray();

    [Fact]
    public void AStartOnAnEmptyFolderSavesTheDefaultsAndTheNextStartLoadsThem()
    {
        // A fresh temporary folder is needed because the empty-folder path is what creates the
        // default config file.
        var folder = Directory.CreateTempSubdirectory("bartender-start").FullName;
        try
        {
            var first = new BarSession(folder);
            Assert.Equal(4, first.Config.Recipes.Count);
            Assert.True(File.Exists(Path.Combine(folder, "BartenderHelper.json")));
            // Adds a category so the second start can show that later changes were saved, not only
            // the first defaults.
            first.Do("settings", "click Categories", "type \"New category name...\" Tiki", "click + Add Category");
            first.Host.Dispose();
            // Disposing the host must unregister every slash command, or a second session in the
            // same process would collide with them.
            Assert.Empty(first.Host.Commands.Commands);

            using var second = new BarSession(folder);
            // Comparing Ids, not just names, shows the second start loaded the saved recipes
            // instead of generating new defaults.
            Assert.Equal(first.Config.Recipes.Select(r => r.Id), second.Config.Recipes.Select(r => r.Id));
            Assert.Contains("Tiki", second.Config.Categories);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void CommandsAndTheHostsButtonsOpenTheirWindows()
    {
        Assert.Contains("Lounge Menu & Recipe Gallery", s.Do("/bartender"));
        // A second command while the gallery is open closes it, so both commands toggle the same
        // window.
        Assert.DoesNotContain("Lounge Menu & Recipe Gallery", s.Do("/bth"));
        Assert.Contains("BartenderHelper Settings", s.Do("/bth config"));
        Assert.Contains("Drink Package Sharing", s.Do("/bth share"));
        Assert.DoesNotContain("Drink Package Sharing", s.Do("/bth packages"));
        // PACKAGE in capitals still opens the sharing window that packages just closed, so the
        // subcommand match ignores case.
        Assert.Contains("Drink Package Sharing", s.Do("/bth PACKAGE"));
        // The host's settings button toggles too, closing the window that /bth config opened.
        Assert.DoesNotContain("BartenderHelper Settings", s.Do("settings"));
        Assert.Contains("Lounge Menu & Recipe Gallery", s.Do("main"));
    }

    [Fact]
    public void TheGalleryFiltersBySearchCategoryAndTag()
    {
        s.Do("/bartender");
        // Gives Coerthas Iceberry Punch a strong tag for the tag filter below; the upper-case
        // CHAMOMILE shows that search ignores case and also matches ingredients.
        s.Do($"click {s.Number("Edit", "    Coerthas Iceberry Punch")}", "type \"Tags (comma separated)\" cold, strong", "click Save Recipe", "type \"Search drinks or ingredients...\" CHAMOMILE");
        Assert.Equal(new[] { "Gridanian Herbal Tea" }, Cards());

        // The search is cleared first, since filters combine and the tea would otherwise already
        // be the only match.
        s.Do("type \"Search drinks or ingredients...\" ", "click All", "click Mocktail");
        Assert.Equal(new[] { "Gridanian Herbal Tea" }, Cards());

        s.Do("click Mocktail", "click All");
        // Clicking Mocktail again and then All resets the category; the tag drop-down is the All v
        // widget shown between brackets.
        s.Do($"click {s.Number("All v", "] All v [")}", "click Strong");
        Assert.Equal(new[] { "Coerthas Iceberry Punch" }, Cards());
    }

    [Fact]
    public void BroadcastAdSendsTheMessageAndRestartsTheReminder()
    {
        s.Do("/bartender", "click Broadcast Ad");
        Assert.Equal("/say Welcome to the Lounge! Check out our seasonal Rolanberry Fizz and craft cocktails.", Assert.Single(BarSession.Chat));
        // After the broadcast the reminder countdown restarts, so the next ad is due in 14 minutes
        // and some seconds.
        Assert.Contains("⏱ Next ad: 14:", s.Screen);

        var sent = s.Config.LastBroadcastTime;
        // With the ad text typed empty the second broadcast sends nothing and leaves
        // LastBroadcastTime alone.
        s.Do("settings", "click Announcements", "type \"Ad Broadcast Text\" ", "click Broadcast Ad");
        Assert.Single(BarSession.Chat);
        Assert.Equal(sent, s.Config.LastBroadcastTime);
    }

    [Fact]
    public void TheEditorAddsEditsAndDeletesARecipe()
    {
        // The backslash-n stays literal in the C# string; the typed Description line turns it into
        // a real newline, as the Mint\nLime assert shows.
        s.Do("/bartender", "click + Add Recipe", "type \"Drink Name\" Mojito", "type Description Mint\\nLime", "type \"Price (Gil)\" -20");
        // A negative price is clamped, so -20 appears as 0.
        Assert.Contains("Price (Gil): 0", s.Screen);
        s.Do("type \"Price (Gil)\" 4500", "click Category", "click Mocktail", "type \"Tags (comma separated)\" Fresh, minty,", "click Save Recipe");
        var mojito = Drink("Mojito");
        Assert.Equal(("Mint\nLime", 4500, "Mocktail"), (mojito.Description, mojito.PriceGil, mojito.Category));
        // The tag text "Fresh, minty," is split on commas and trimmed, and the empty piece after
        // the last comma is dropped.
        Assert.Equal(new[] { "Fresh", "minty" }, mojito.Tags);
        Assert.DoesNotContain("Recipe Editor", s.Screen);
        Assert.Contains("Mojito", Cards());

        // Editing changes the same Recipe object, so the mojito reference sees the new name and
        // the count stays at 4 defaults plus 1.
        s.Do($"click {s.Number("Edit", "    Mojito")}", "type \"Drink Name\" Nojito", "click Save Recipe");
        Assert.Equal("Nojito", mojito.Name);
        Assert.Equal(5, s.Config.Recipes.Count);

        // Delete only asks for confirmation; the recipe stays until Yes is clicked.
        s.Do($"click {s.Number("Edit", "    Nojito")}", "click Delete Recipe");
        Assert.Contains("Are you sure you want to delete 'Nojito'?", s.Screen);
        s.Do("click Yes, Delete Recipe");
        Assert.DoesNotContain(mojito, s.Config.Recipes);
        Assert.DoesNotContain("Recipe Editor", s.Screen);
    }

    [Fact]
    public void TheIconStudioPaintsTheChosenGlassOnTheCard()
    {
        // A game icon is drawn on the card as a 96x96 image with the chosen icon id.
        s.Do("/bartender", "click + Add Recipe", "type \"Drink Name\" Boba", "click Select FFXIV Drink Icon", "click Bubble Tea (Icon #24425)");
        Assert.Contains("[icon 24425 96x96]", s.Screen);

        // The liquid colour has eight hex digits and the border six, to test both forms of colour
        // input.
        s.Do("click Custom Icon", "click Glass Shape", "click Martini", "type \"Liquid Color\" #11223344", "type \"Border Color\" 445566",
            "click Garnish Overlay", "click Cloud Banana", "click Save Recipe");
        var boba = Drink("Boba");
        // IconMode 1 is custom; a six-digit colour gets alpha FF added, so 445566 is stored as
        // 0x445566FF.
        Assert.Equal((1, "Martini", 0x11223344u, 0x445566FFu, 25319), (boba.IconMode, boba.GlassShape, boba.LiquidColorRgba, boba.BgBorderColorRgba, boba.GarnishIconId));
        // Slicing from the Boba title keeps the checks inside that card and away from other cards'
        // shapes.
        var card = s.Screen[s.Screen.IndexOf("\n    Boba\n", StringComparison.Ordinal)..];
        // A Martini glass draws its liquid as a filled triangle in the exact RGBA typed.
        Assert.Matches(@"\n +filled triangle \(\d+,\d+\) \(\d+,\d+\) \(\d+,\d+\) #11223344\n", card);
        Assert.Contains("rect (", card);
        Assert.Contains("#445566FF", card);
        Assert.Contains("icon 25319 (", card);
    }

    [Fact]
    public void TheStepEditorAddsEditsDeletesReordersAndChainsSteps()
    {
        // Each quick button appends a step; both are at the end at this point.
        s.Do("/bartender", "click + Add Recipe", "click Action Steps & Macro Sequence", "click + /yes", "click + /trade <t>");
        // Setting the insert position to 2 puts /cheer between /yes and /trade, giving /yes,
        // /cheer, /trade.
        s.Do($"type {s.Number("", "at pos:")} 2", "click + /cheer");
        // Step #3 is the old /trade step; deleting #1 then leaves /cheer motion and /em bows.,
        // whose 4.5 s wait moves with it to index 1.
        s.Do($"type {s.Number("", "Step #3]")} /em bows.", $"type {s.Number("Wait (sec)", "Step #3]")} 4.5", $"click {s.Number("Delete", "Step #1]")}");
        s.Do("click Save Recipe");
        var recipe = s.Config.Recipes[^1];
        Assert.Equal(new[] { "/cheer motion", "/em bows." }, recipe.Steps.Select(x => x.Command));
        Assert.Equal(4.5f, recipe.Steps[1].DelaySeconds);

        s.Do($"click {s.All("Edit")[^1]}", "click Action Steps & Macro Sequence");
        // Dragging step #1 onto step #2 swaps the two steps in the same recipe object.
        s.Do($"drag {s.Number("Step #1")} {s.Number("Step #2")}");
        Assert.Equal(new[] { "/em bows.", "/cheer motion" }, recipe.Steps.Select(x => x.Command));

        s.ClickDrawnText("Link");
        Assert.True(recipe.Steps[1].IsChained);
        // A chained step ignores its own wait, so the field is disabled and shows the 300 ms
        // chained delay.
        Assert.Contains("Wait (sec): 300ms (chained) (disabled)", s.Screen);
        // Choosing the settings delay while chained, then unlinking, leaves UseSettingsDelay on
        // and chaining off.
        s.ClickDrawnText("Clock");
        s.ClickDrawnText("Link");
        Assert.Equal((false, true), (recipe.Steps[1].IsChained, recipe.Steps[1].UseSettingsDelay));
        Assert.Contains("Wait (sec): 300ms (settings) (disabled)", s.Screen);
    }

    [Fact]
    public void RawMacroTextIsAppendedAsStepsWithItsWaits()
    {
        s.Do("/bartender", "click + Add Recipe", "click Action Steps & Macro Sequence", "click + /yes", "click Import Raw Text Macro");
        // The literal \n sequences are split into lines: a trailing <wait.X> sets that line's
        // delay and blank lines are skipped.
        s.Do($"type {s.Number("", "Paste FFXIV Text Macro Block:")} /em pours. <wait.2.5>\\n\\n/cheer motion\\n<wait.4>", "click Parse & Append to Action Steps", "click Save Recipe");

        var steps = s.Config.Recipes[^1].Steps;
        Assert.Equal(new[] { "/yes motion", "/em pours.", "/cheer motion" }, steps.Select(x => x.Command));
        // The default 3 s applies where no wait shares the line, so the lone <wait.4> line changes
        // nothing and adds no step.
        Assert.Equal(new[] { 3f, 2.5f, 3f }, steps.Select(x => x.DelaySeconds));
    }

    [Fact]
    public void ACardsMenuViewsEditsServesDuplicatesAndDeletes()
    {
        s.Do("/bartender");
        var fizz = Drink("Rolanberry Fizz");
        var edit = s.Number("Edit", "    Rolanberry Fizz");
        // A right-click on the card's Edit button opens the context menu, and choosing an item
        // closes it.
        Assert.Contains("-- menu --", s.Do($"rclick {edit}"));
        Assert.Contains("Recipe Viewer ==", s.Do("click View Recipe"));
        Assert.DoesNotContain("-- menu --", s.Screen);
        Assert.Contains("Edit Recipe: Rolanberry Fizz", s.Do($"rclick {edit}", "click Edit Recipe"));
        // Quick +1 Served bumps TimesServed without running the steps.
        s.Do("click Cancel", $"rclick {edit}", "click Quick +1 Served");
        Assert.Equal(1, fizz.TimesServed);
        Assert.Contains("1x served", s.Screen);
        // The copy is appended at the end with " (Copy)" after the name.
        s.Do($"rclick {edit}", "click Duplicate Recipe");
        Assert.Equal("Rolanberry Fizz (Copy)", s.Config.Recipes[^1].Name);
        s.Do($"rclick {edit}", "click Delete Recipe");
        Assert.DoesNotContain(fizz, s.Config.Recipes);
    }

    [Fact]
    public void AutomaticServingPlaysTheStepsOnTheirTimersAndCountsTheDrink()
    {
        s.Do("/bartender");
        // Auto-serve sends step 1 straight away; later steps wait for their timers.
        s.Do($"click {s.Number("View", "    Gridanian Herbal Tea")}", "click Start Auto-Serve");
        Assert.Single(BarSession.Chat);
        // 5.3 s passes the first step's wait, so step 2 is sent.
        s.Do("wait 5.3");
        Assert.Equal("/em stirs in a golden spoonful of wild lavender honey until dissolved.", BarSession.Chat[^1]);

        // While paused no timer runs, so 10 s passes without a third message.
        s.Do("click Pause", "wait 10");
        Assert.Equal(2, BarSession.Chat.Count);
        Assert.Contains("PAUSED — Step 2/4", s.Screen);
        s.Do("click Resume", "wait 4");
        Assert.Equal(3, BarSession.Chat.Count);
        // Next Step sends the following step at once without waiting for its timer.
        s.Do("click Next Step");
        Assert.Equal("/trade <t>", BarSession.Chat[^1]);
        Assert.Contains("Idle — Ready to execute", s.Do("click Stop"));

        // A full run of the four steps in 16 s brings the chat from 4 to 8 lines and counts the
        // drink once.
        s.Do("click Start Auto-Serve", "wait 16");
        Assert.Equal(8, BarSession.Chat.Count);
        Assert.Contains("Drink Served! — Recipe complete.", s.Screen);
        // One tea served adds its 3,500 gil price to the session revenue.
        Assert.Contains("Drinks Served: 1 | Total Revenue: 3,500 Gil", s.Screen);
        Assert.Equal((1, 1, 1), (Drink("Gridanian Herbal Tea").LifetimeTimesServed, s.Config.SessionDrinksServed, s.Config.TotalDrinksServed));
    }

    [Fact]
    public void ManualServingWaitsForEachStepAndTheLastOneCountsTheDrink()
    {
        s.Do("/bartender");
        // Clicking the checkbox turns automatic mode off, so each step waits to be triggered.
        s.Do($"click {s.Number("View", "    Gridanian Herbal Tea")}", "click Automatic Mode (<wait.X> Timers)");
        Assert.False(s.Config.IsAutomaticMode);
        Assert.Contains("Manual Mode — Ready (Next step is #1)", s.Screen);

        // In manual mode no timer advances, so waiting 10 s after step 1 sends nothing else.
        s.Do("click Next Step", "wait 10");
        Assert.Single(BarSession.Chat);
        Assert.Contains("Manual Mode — Step #1/4 (Ready for next step)", s.Screen);
        // The third Run button runs one step out of order and starts its recommended-wait
        // countdown.
        s.Do($"click {s.All("Run")[2]}");
        Assert.Equal("/em serves the aromatic tea in a painted ceramic mug, radiating warmth.", BarSession.Chat[^1]);
        Assert.Contains("Recommended wait: 3.0s remaining", s.Screen);
        // Reset returns to step #1 and, as the next assert shows, does not count a drink.
        Assert.Contains("Manual Mode — Ready (Next step is #1)", s.Do("click Reset"));
        Assert.Equal(0, s.Config.SessionDrinksServed);

        // Running the last step is what counts the drink, even when earlier steps were skipped.
        s.Do($"click {s.All("Run")[3]}");
        Assert.Contains("Drink Served!", s.Screen);
        Assert.Equal(1, s.Config.SessionDrinksServed);
    }

    [Fact]
    public void SessionStatsResetFromTheFooterAndSettingsAndLifetimeStatsListTheTopDrinks()
    {
        s.Do("/bartender");
        var tea = s.Number("Edit", "    Gridanian Herbal Tea");
        // Serves the tea twice and the sunrise once, giving a session of 3 drinks.
        s.Do($"rclick {tea}", "click Quick +1 Served", $"rclick {tea}", "click Quick +1 Served");
        s.Do($"rclick {s.Number("Edit", "    Thanalan Sunrise")}", "click Quick +1 Served");
        s.Do("click Reset Session");
        Assert.Contains("-- Confirm Session Reset --", s.Screen);
        s.Do("click Yes, Reset Session");
        Assert.Contains("Drinks Served: 0 | Total Revenue: 0 Gil", s.Screen);
        // A session reset clears per-session counts but keeps lifetime ones, so the tea shows 0
        // this session and 2 lifetime.
        Assert.Equal((0, 2), (Drink("Gridanian Herbal Tea").TimesServed, Drink("Gridanian Herbal Tea").LifetimeTimesServed));

        s.Do($"rclick {tea}", "click Quick +1 Served", "settings", "click Lifetime Stats");
        Assert.Contains("Drinks Served This Session: 1", s.Screen);
        // One more serve gives the tea 3 lifetime serves at 3,500 gil, totalling 10,500 gil.
        Assert.Contains("• Gridanian Herbal Tea: 3x served (10,500 Gil)\n", s.Screen);
        // The top-drinks list is ordered by serves, so the tea at 3 comes before the sunrise at 1.
        Assert.True(s.Screen.IndexOf("Gridanian Herbal Tea: 3x", StringComparison.Ordinal) < s.Screen.IndexOf("Thanalan Sunrise: 1x", StringComparison.Ordinal));
        s.Do("click Reset Session Stats");
        // Total drinks served is lifetime: 2 + 1 + 1 = 4 survives the reset.
        Assert.Equal((0, 0L, 4), (s.Config.SessionDrinksServed, s.Config.SessionGilEarned, s.Config.TotalDrinksServed));
    }

    [Fact]
    public void SettingsChangeDelaysChannelsAnnouncementsCategoriesThemeAndRecipes()
    {
        // The delay is clamped to 50 to 2000 ms; typing 10 stores the minimum, 0.05 s.
        s.Do("settings", "type \"Chained Step Delay (ms)\" 10");
        Assert.Equal(0.05f, s.Config.ChainedStepDelaySeconds);
        Assert.Contains("Chained Step Delay (ms): 2000", s.Do("type \"Chained Step Delay (ms)\" 5000"));
        s.Do("click Default Chat Channel", "click /party");
        // The announcement bar starts on, so this click turns it off; an interval of 0 is raised
        // to the 1-minute minimum.
        s.Do("click Announcements", "click Enable Venue Announcement Bar", "type \"Ad Title\" Happy Hour", "click Announcement Channel", "click /shout",
            "type \"Broadcast Reminder Interval (Minutes)\" 0");
        Assert.Equal(("/party", false, "Happy Hour", "/shout", 1), (s.Config.DefaultChatChannel, s.Config.EnableAnnouncements, s.Config.AnnouncementTitle, s.Config.AnnouncementChannel, s.Config.AnnouncementTimerMinutes));

        // Adding Tiki and wine targets the category list; the input still shows wine afterwards.
        s.Do("click Categories", "type \"New category name...\" Tiki", "click + Add Category", "type \"New category name...\" wine", "click + Add Category");
        Assert.Equal(7, s.Config.Categories.Count);
        Assert.Contains("New category name...: wine", s.Screen);
        s.Do($"click {s.Number("Remove", "• Tiki")}");
        Assert.DoesNotContain("Tiki", s.Config.Categories);

        // One recipe is removed directly so that Reset Default Recipes has something to restore,
        // back to 4.
        s.Config.Recipes.RemoveAt(0);
        s.Do("click Theme & Maintenance", "click Visual Theme", "click Ember Noir", "click Reset Default Recipes");
        Assert.Equal(4, s.Config.Recipes.Count);
        // Reading the config through a new plugin interface on the same folder shows the theme and
        // the 2000 ms delay were saved to disk.
        var saved = (Configuration)new DalamudPluginInterface(s.Folder, "BartenderHelper").GetPluginConfig()!;
        Assert.Equal(("Ember Noir", 2.0f), (saved.SelectedTheme, saved.ChainedStepDelaySeconds));
        Assert.Contains("Drink Package Sharing", s.Do("click 📦 Open Drink Package Manager (Import / Export)"));
    }

    [Fact]
    public void ExportWritesTheSelectedDrinksToAFileOrTheClipboard()
    {
        // With nothing selected, export reports an error instead of writing a file.
        s.Do("/bth share", "click Deselect All", "click 💾 Export to JSON File...");
        Assert.Contains("Selected: 0 of 4 drinks", s.Screen);
        Assert.Contains("❌ No drinks selected to export!", s.Screen);

        // Tag and category picks add to the selection, one drink each, for 2 of 4.
        s.Do("click Select by Tag...", "click Check Tag: Strong", "click Select by Category...", "click Check Category: Mocktail");
        Assert.Contains("Selected: 2 of 4 drinks", s.Screen);
        // The first row's checkbox adds one more drink, so 3 are exported; the .json extension is
        // added to the chosen path.
        s.Do($"click {s.Number("", "Export | Drink Name")}", "click 💾 Export to JSON File...", $"type Path {Path.Combine(s.Folder, "drinks")}", "click OK");
        Assert.Contains("✅ Successfully exported 3 drinks to drinks.json!", s.Screen);
        var file = DrinkPackageService.LoadFromFile(Path.Combine(s.Folder, "drinks.json"))!;
        Assert.Equal(new[] { "Rolanberry Fizz", "Coerthas Iceberry Punch", "Gridanian Herbal Tea" }, file.Recipes.Select(r => r.Name));

        // The clipboard text must parse back as a package with all four recipes.
        s.Do("click Select All", "click 📋 Copy Package to Clipboard");
        Assert.Contains("✅ Copied package with 4 drinks to clipboard!", s.Screen);
        Assert.Equal(4, DrinkPackageService.DeserializePackage(ImGuiHost.Clipboard)!.Recipes.Count);
    }

    [Fact]
    public void ImportLoadsAFileOrTheClipboardAndHandlesDuplicatesAsChosen()
    {
        var file = Path.Combine(s.Folder, "guests.json");
        // The package holds one name that clashes with a default and one new drink with a new
        // category.
        DrinkPackageService.ExportToFile(file, new DrinkPackage { PackageName = "Guest List", Recipes = { new Recipe { Name = "Rolanberry Fizz", PriceGil = 1 }, new Recipe { Name = "Mead", Category = "Honey" } } });
        // Pasting from the still-empty clipboard only reports an error.
        s.Do("/bth share", "click 📥 Import Package", "click 📋 Paste from Clipboard");
        Assert.Contains("❌ Clipboard is empty!", s.Screen);
        s.Do("click 📂 Browse JSON File...", $"type Path {file}", "click OK");
        Assert.Contains("✅ Loaded package 'Guest List' with 2 drinks.", s.Screen);
        Assert.Contains("| Rolanberry Fizz | ⚠\uFE0F Exists locally |", s.Screen);
        Assert.Contains("| Mead | ✨ New drink |", s.Screen);

        s.Do("click Deselect All", "click 📥 Import Selected Drinks (0)");
        Assert.Contains("❌ No drinks selected to import!", s.Screen);
        // Duplicates are skipped by default, so only Mead is imported and its category Honey is
        // added.
        s.Do("click Select All", "click 📥 Import Selected Drinks (2)");
        Assert.Contains("Imported: 1 | Overwritten: 0 | Skipped: 1", s.Screen);
        Assert.Contains("Honey", s.Config.Categories);
        // Overwrite replaces both, since Mead now exists too, and Fizz takes the package price of
        // 1.
        s.Do("click Overwrite", "click 📥 Import Selected Drinks (2)");
        Assert.Contains("Imported: 0 | Overwritten: 2 | Skipped: 0", s.Screen);
        Assert.Equal(1, Drink("Rolanberry Fizz").PriceGil);
        // Unticking the first row leaves only Mead, which is added again under a new name.
        s.Do("click Keep Both (Add Copy)", $"click {s.Number("", "Import | Drink Name")}", "click 📥 Import Selected Drinks (1)");
        Assert.Equal("Mead (Imported)", s.Config.Recipes[^1].Name);

        s.Do("clipboard not a drink", "click 📋 Paste from Clipboard");
        Assert.Contains("❌ Clipboard content is not a valid drink package or recipe JSON.", s.Screen);
        // A bare JSON array of recipes is also accepted and wrapped in a package named Imported
        // Recipes.
        s.Do("clipboard [{\"Name\":\"Sake\"}]", "click 📋 Paste from Clipboard");
        Assert.Contains("✅ Loaded package 'Imported Recipes' from clipboard (1 drinks).", s.Screen);
    }
}
