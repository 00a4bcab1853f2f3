/*
 * Unit tests for macro text parsing, configuration cleanup, drink package serialisation and
 * import, and timed macro execution, each checked through its public methods. The executor tests
 * drive a Framework by hand in 0.1-second ticks and read the commands sent from UIModule.ChatLog.
 * Because ChatLog is static, each executor test clears it in the constructor.
 */
using System;
using System.Linq;
using BartenderHelper.Models;
using BartenderHelper.Services;
using Dalamud.Plugin.Services;
using FFXIVClientStructs.FFXIV.Client.UI;
using Xunit;

namespace BartenderHelper.Tests;

public class MacroParserTests
{
    [Fact]
    public void WaitTokensSetTheDelayAndOtherLinesTakeTheDefault()
    {
        // Lines split on \r\n, \r or \n, and the wait token matches in any case. It is stripped
        // from the command and sets that line's delay, so the lines get 4, 2.5 and 7; untagged
        // lines take the passed default.
        var steps = MacroParser.ParseMacroText("/em grins.\r\n/yes motion <WAIT.2.5>\r/shakedrink motion <wait.7>\n", 4f);

        Assert.Equal(new[] { "/em grins.", "/yes motion", "/shakedrink motion" }, steps.Select(s => s.Command));
        Assert.Equal(new[] { 4f, 2.5f, 7f }, steps.Select(s => s.DelaySeconds));
    }

    [Fact]
    public void BlankLinesAndLinesWithOnlyAWaitAreSkipped()
    {
        // The lone <wait.8> line is dropped, and its delay does not carry over: /cheer gets 3, the
        // default when none is passed.
        var steps = MacroParser.ParseMacroText("\n   \n<wait.8>\n/cheer motion\n\n");

        Assert.Equal("/cheer motion", Assert.Single(steps).Command);
        Assert.Equal(3f, steps[0].DelaySeconds);
        Assert.Empty(MacroParser.ParseMacroText("  \n "));
    }
}

public class ConfigurationTests
{
    [Fact]
    public void CategoriesAreTrimmedWithoutBlanksOrCaseDuplicatesAndAnEmptyListIsReset()
    {
        // Entries are trimmed and blanks dropped, and a later case-insensitive duplicate is
        // dropped while the first spelling stays: "Wine" and "TIKI" go, and " Tiki " becomes
        // "Tiki".
        var config = new Configuration { Categories = new() { " Tiki ", "wine", "", "Wine", "TIKI", "Beer" } };
        config.EnsureCleanCategories();
        Assert.Equal(new[] { "Tiki", "wine", "Beer" }, config.Categories);

        config.Categories = new();
        config.EnsureCleanCategories();
        // An empty list is replaced by this default set, in this order.
        Assert.Equal(new[] { "Cocktail", "Mocktail", "Wine", "Beer", "Hot Drink", "Specialty" }, config.Categories);
    }

    [Fact]
    public void TagsGatherEveryRecipesTagsAndTheDefaultsComeBack()
    {
        var recipe = new Recipe { Tags = new() { " Smoky", "smoky", " ", "cold" } };
        var config = new Configuration { CustomTags = new() { "Zesty", " zesty " }, Recipes = new() { recipe } };

        config.EnsureCleanTags();

        Assert.Equal(new[] { "Smoky", "cold" }, recipe.Tags);
        // The expected order is the existing custom tags, then the recipe tags ("Smoky", "cold"),
        // then the defaults; " zesty " collapses into "Zesty".
        Assert.Equal(new[] { "Zesty", "Smoky", "cold", "Virgin", "Cocktail", "Sweet", "Fruity", "Hot", "Spirits", "Wine", "Strong", "Specialty" }, config.CustomTags);
    }
}

public class DrinkPackageServiceTests
{
    private static Recipe Drink(string name, int served = 0) => new()
    {
        Name = name,
        Category = "Tiki",
        Tags = new() { "Smoky" },
        TimesServed = served,
        LifetimeTimesServed = served,
        Steps = new() { new RecipeStep { Command = "/em pours." } },
    };

    [Fact]
    public void ASerialisedPackageKeepsTheNamesAndClearsTheCountsOfItsCopiesOnly()
    {
        var original = Drink("Rolanberry Fizz", served: 5);
        // A blank package name becomes "Drink Collection" and the author is trimmed.
        var json = DrinkPackageService.SerializePackage(new DrinkPackage { PackageName = "  ", Author = " Ada ", Recipes = new() { original } });

        var package = DrinkPackageService.DeserializePackage(json)!;
        var copy = Assert.Single(package.Recipes);
        Assert.Equal("Rolanberry Fizz", copy.Name);
        Assert.Equal(0, copy.LifetimeTimesServed);
        Assert.Equal("Drink Collection", package.PackageName);
        Assert.Equal("Ada", package.Author);
        // The copy's served counts are cleared, while the source recipe still reads 5.
        Assert.Equal(5, original.TimesServed);
    }

    [Fact]
    public void ABareRecipeListOrASingleRecipeImportsAndInvalidJsonDoesNot()
    {
        // A bare array still imports, field names match in any case ("name"), and the package is
        // named "Imported Recipes".
        var list = DrinkPackageService.DeserializePackage("[{\"Name\":\"Sour\"},{\"name\":\"Fizz\"}]");
        Assert.Equal(new[] { "Sour", "Fizz" }, list!.Recipes.Select(r => r.Name));
        Assert.Equal("Imported Recipes", list.PackageName);

        var single = DrinkPackageService.DeserializePackage("{\"Name\":\"Sour\",\"Description\":\"Tart\"}");
        Assert.Equal("Sour", Assert.Single(single!.Recipes).Name);
        Assert.Equal("Tart", single.Description);

        // Malformed JSON yields null, and so does an object with no recipe name.
        Assert.Null(DrinkPackageService.DeserializePackage("{\"Recipes\": [ oops"));
        Assert.Null(DrinkPackageService.DeserializePackage("{\"Description\":\"no name\"}"));
    }

    [Fact]
    public void EachDuplicateModeTreatsAnExistingNameItsOwnWay()
    {
        var existing = Drink("Sour", served: 7);
        var config = new Configuration { Recipes = new() { existing } };
        var incoming = new[] { Drink(" sour "), Drink("Fizz") };

        // " sour " matches "Sour" after trimming and ignoring case, so it is skipped and the
        // stored instance stays. Fizz is added, and its category "Tiki" joins the category list.
        var skipped = DrinkPackageService.ImportRecipes(config, incoming, ImportDuplicateMode.SkipExisting);
        Assert.Equal((1, 1, 0), (skipped.ImportedCount, skipped.SkippedCount, skipped.OverwrittenCount));
        Assert.Same(existing, config.Recipes[0]);
        Assert.Contains("Tiki", config.Categories);

        var overwritten = DrinkPackageService.ImportRecipes(config, new[] { Drink("SOUR") }, ImportDuplicateMode.Overwrite);
        Assert.Equal(1, overwritten.OverwrittenCount);
        // Overwrite keeps the existing Id and its lifetime count of 7, and takes the incoming
        // name; TimesServed reads 0.
        Assert.Equal((existing.Id, "SOUR", 0, 7), (config.Recipes[0].Id, config.Recipes[0].Name, config.Recipes[0].TimesServed, config.Recipes[0].LifetimeTimesServed));

        DrinkPackageService.ImportRecipes(config, new[] { Drink("Fizz") }, ImportDuplicateMode.KeepBoth);
        // KeepBoth adds a name clash under a "(Imported)" suffix with a fresh Id.
        Assert.Equal(new[] { "SOUR", "Fizz", "Fizz (Imported)" }, config.Recipes.Select(r => r.Name));
        Assert.Equal(3, config.Recipes.Select(r => r.Id).Distinct().Count());
    }
}

public class MacroExecutorTests : IDisposable
{
    private readonly Framework framework = new();
    private readonly Configuration config = new() { ChainedStepDelaySeconds = 0.5f };
    private readonly Recipe recipe = new()
    {
        Name = "Sour",
        PriceGil = 400,
        Steps = new()
        {
            new RecipeStep { Command = "/em shakes.", DelaySeconds = 2f },
            new RecipeStep { Command = "/em pours.", DelaySeconds = 9f, IsChained = true },
            new RecipeStep { Command = "/trade <t>", DelaySeconds = 1f },
        },
    };

    private readonly MacroExecutor executor;

    public MacroExecutorTests()
    {
        UIModule.ChatLog.Clear();
        executor = new MacroExecutor(config, framework);
    }

    public void Dispose() => executor.Dispose();

    private void Tick(double seconds)
    {
        // Rounding rather than truncating keeps a count such as 2.1 / 0.1 from dropping a slice if
        // the division lands just under a whole number.
        for (int i = 0; i < (int)Math.Round(seconds / 0.1); i++) framework.Tick(TimeSpan.FromSeconds(0.1));
    }

    [Fact]
    public void AutomaticServingSendsEachStepWhenItsDelayEndsAndCountsTheDrink()
    {
        // The first step is sent at once. After its 2 s, the chained step follows after the 0.5 s
        // chain delay instead of its own 9 s. The last step's 1 s then ends the run and adds the
        // price of 400 to the session and total gil.
        executor.StartRecipe(recipe);
        Assert.Equal(new[] { "/em shakes." }, UIModule.ChatLog);

        Tick(2.1);
        Assert.Equal(2, UIModule.ChatLog.Count);
        Tick(0.6);
        Assert.Equal("/trade <t>", UIModule.ChatLog[^1]);
        Tick(1.1);

        Assert.False(executor.IsRunning);
        Assert.True(executor.JustCompleted);
        Assert.Equal((1, 1, 1, 400L, 1, 400L), (recipe.TimesServed, recipe.LifetimeTimesServed, config.SessionDrinksServed, config.SessionGilEarned, config.TotalDrinksServed, config.TotalGilEarned));
    }

    [Fact]
    public void ManualStepsWaitForTheUserAndTheLastOneCountsTheDrink()
    {
        // Loading sends nothing; each StepNext sends one step, and elapsed time never advances a
        // manual run.
        executor.LoadRecipe(recipe);
        executor.IsAutomaticMode = false;

        executor.StepNext();
        Tick(3);
        Assert.Equal(new[] { "/em shakes." }, UIModule.ChatLog);
        Assert.Equal(0, executor.CurrentStepIndex);

        // TriggerStep sends step 1 directly, and because that step is chained its timer total is
        // the 0.5 s chain delay.
        executor.TriggerStep(1);
        Assert.Equal(0.5f, executor.ManualTimerTotalDelay);
        executor.StepNext();
        Assert.True(executor.JustCompleted);
        Assert.Equal(1, config.SessionDrinksServed);

        // After completion, StepNext starts again at step 0 and sends "/em shakes." once more.
        executor.StepNext();
        Assert.Equal(0, executor.CurrentStepIndex);
        Assert.Equal(new[] { "/em shakes.", "/em pours.", "/trade <t>", "/em shakes." }, UIModule.ChatLog);
    }
}
