/*
 * Checks each job end to end as a building mod wires it: loading through the chainloader, loading
 * or generating sprites, choosing the language, discount factors, scaling costs when the craft
 * menu opens, replacing recipes, giving each game copy its own save folder, migrating save files,
 * PNG row order, reporting each error once, the shared vanilla flag and the IL2CPP helpers. Costs,
 * discounts, patches and domain data are process-wide, so every test relies on ProcessTest's reset
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using LanteFen;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;
using ZalbeRia;

namespace Tests;

/// <summary>Un test par tâche, par le code tel qu'un mod de bâtiment le relie.</summary>
public class JobTests : ProcessTest
{
    [Fact]
    public void LoadingABuildingModAddsItsRecipe()
    {
        // Pointing the BepInEx root at the shared temp folder puts the mod's old store path under
        // it, which the OldPath assertion below checks.
        Paths.BepInExRootPath = Temp;
        IL2CPPChainloader.Instance = new IL2CPPChainloader();
        IL2CPPChainloader.Instance.LoadPlugins(typeof(TestBuilding).Assembly);

        Assert.Equal(["test.coffre"], Il2CppUtil.Plugins().Select(p => p.Metadata.GUID));
        Assert.True(BuildingPlugin.Enabled.Value);
        Assert.Equal("building_300.json", BuildingStore.Name);
        Assert.Equal(Path.Combine(Temp, "ZalbeRia", "300.json"), BuildingStore.OldPath);
        Assert.NotNull(BuildingSprites.Icon);
        // No discount is registered, so the recipe's quantities 5 and 1 appear unscaled under type
        // 300.
        Assert.Equal([5, 1], Quantities(300));
        // The domain slot named by CraftCosts' private OwnerKey holds the GUID of the mod that
        // owns the cost patch.
        Assert.Equal("test.coffre", AppDomain.CurrentDomain.GetData(Const(typeof(CraftCosts), "OwnerKey")));

        // Clearing the table first proves that a mod whose Enabled config entry is false adds no
        // recipe when it is loaded by hand.
        CraftMenu._craftingCosts.Clear();
        var disabled = new TestBuilding();
        disabled.Config.Bind("Batiment", "Enabled", true, "").Value = false;
        disabled.Load();
        Assert.Empty(CraftMenu._craftingCosts);
    }

    [Fact]
    public void BuildingSpritesComeFromTheModOrAreGenerated()
    {
        var color = new Color(0.9f, 0.7f, 0.2f);
        BuildingPlugin.Definition = new BuildingDefinition { IconColor = color };
        BuildingPlugin.Logger = BepInEx.Logging.Logger.CreateLogSource("Test");

        // Loading from the test assembly gives an icon 24 pixels wide at 24 pixels per unit.
        BuildingSprites.Load(typeof(JobTests).Assembly);
        Assert.Equal(24, BuildingSprites.Icon.pixelsPerUnit);
        Assert.Equal(24, BuildingSprites.Icon.texture.width);

        // Loading from the core library assembly gives a generated 32×32 icon and no world sprite.
        // At (1, 20) the pixel is clear. At (3, 20) the colour is moved 55% toward black, at (17,
        // 5) 45% toward white, and at (8, 20) it is the plain icon colour.
        BuildingSprites.Load(typeof(object).Assembly);
        var icon = BuildingSprites.Icon.texture;
        Assert.Equal((32, 32), (icon.width, icon.height));
        Assert.Null(BuildingSprites.World);
        Assert.Equal(Color.clear, icon.GetPixel(1, 20));
        Assert.Equal(Color.Lerp(color, Color.black, 0.55f), icon.GetPixel(3, 20));
        Assert.Equal(Color.Lerp(color, Color.white, 0.45f), icon.GetPixel(17, 5));
        Assert.Equal(color, icon.GetPixel(8, 20));
    }

    [Theory]
    [InlineData("fr-CA", true)]
    [InlineData("FR", true)]
    [InlineData("en", false)]
    [InlineData(null, false)]
    public void LanguageFollowsTheSelectedLocale(string code, bool french)
    {
        // The codes fr-CA and FR both pick French, so the match ignores case and region; en and a
        // null locale give English.
        LocalizationSettings.SelectedLocale = code == null ? null : new Locale(code);
        var building = new BuildingDefinition { NameFr = "Coffre", NameEn = "Chest", DescriptionFr = "Range", DescriptionEn = "Stores" };

        Assert.Equal(french ? "oui" : "yes", Lang.Pick("oui", "yes"));
        Assert.Equal(french ? ("Coffre", "Range") : ("Chest", "Stores"), (building.Name, building.Description));
    }

    [Theory]
    [InlineData(0.4f, 0.2f, 0.5f)]
    [InlineData(1f, -0.5f)]
    [InlineData(0.5f, 0.5f, float.NaN)]
    [InlineData(0.25f, 0.5f, 0.5f, 0.5f)]
    public void DiscountsGiveTheFactor(float factor, params float[] discounts)
    {
        // NaN stands for a provider that throws.
        for (var i = 0; i < discounts.Length; i++)
        {
            var discount = discounts[i];
            // Each provider gets its own key, d0, d1 and so on, so none replaces another; the
            // lambda captures the local copy of the discount, not the loop index.
            CraftCosts.RegisterDiscount("d" + i, () => float.IsNaN(discount) ? throw new InvalidOperationException() : discount);
        }
        // The expected factors follow the product of one minus each discount: 0.8 × 0.5 = 0.4. A
        // negative discount leaves 1, and a throwing provider is skipped, leaving 0.5. Three
        // halves, whose product is 0.125, are expected to give 0.25.
        Assert.Equal(factor, CraftCosts.Factor, 5);
    }

    [Fact]
    public void OpeningTheCraftMenuScalesTheTable()
    {
        // Base costs 10, 3 and 0 under a 0.5 factor are expected as 5, 2 and 1: 1.5 rounds up to
        // 2, and a zero cost becomes 1.
        CraftMenu._craftingCosts[(BuildType)1] = Costs(10, 3, 0);
        CraftCosts.Install(new Harmony("test.craft"), "test");
        CraftCosts.RegisterDiscount("d", () => 0.5f);

        new CraftMenu().Open();
        Assert.Equal([5, 2, 1], Quantities(1));
    }

    [Fact]
    public void AddRecipeReplacesATypesRecipe()
    {
        var discount = 0.5f;
        CraftCosts.Install(new Harmony("test.craft"), "test");
        CraftCosts.RegisterDiscount("d", () => discount);
        // The first recipe is synced once so that its quantities are recorded as base costs before
        // it is replaced.
        CraftCosts.AddRecipe((BuildType)7, ((ResourceType)1, 4), ((ResourceType)5, 8));
        CraftCosts.Sync();
        CraftCosts.AddRecipe((BuildType)7, ((ResourceType)2, 6), ((ResourceType)3, 1));

        // After the replacement, the new recipe is scaled from its own base with its resource
        // types kept: 6 × 0.5 = 3, and 1 × 0.5 rounds up to 1.
        CraftCosts.Sync();
        var recipe = CraftMenu._craftingCosts[(BuildType)7];
        Assert.Equal([(2, 3), (3, 1)], recipe.Select(c => ((int)c.resourceType, c.quantity)));
        // With no discount the quantities return to 6 and 1, so the first recipe's base costs of 4
        // and 8 were dropped.
        discount = 0f;
        CraftCosts.Sync();
        Assert.Equal([6, 1], Quantities(7));
    }

    [Fact]
    public void ALaterGameCopyGetsItsOwnSaveFolder()
    {
        // Builds a fresh root holding both game saves, a prefixed mod save, an unrelated file and
        // a stale copy folder containing an old file.
        var root = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = root;
        foreach (var name in new[] { "game.save", "persistent.save", SaveSlotApi.Prefix + "a.json", "autre.txt" })
            File.WriteAllText(Path.Combine(root, name), name);
        var dir = Path.Combine(root, "coop_test_2");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "ancien.txt"), "");
        // Holding the mutex named after index 0 makes this process the next copy, with index 1.
        using var first = new Mutex(false, Const(typeof(GameInstance), "MutexName") + 0);

        // Index 1 gives the suffix _test2 and the folder coop_test_2 under the data root.
        Assert.Equal((1, "_test2", dir), (GameInstance.Index, GameInstance.Suffix, GameInstance.SaveDirectory));
        // Only persistent.save and the prefixed mod file are copied in. game.save and autre.txt
        // stay behind, and the stale ancien.txt is gone.
        Assert.Equal([SaveSlotApi.Prefix + "a.json", "persistent.save"], Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        // The game's save file names are redirected into the copy folder, joined with a forward
        // slash.
        Assert.Equal((dir + "/game.save", dir + "/persistent.save"), (SaveSystem.GameFileName, SaveSystem.PersistentFileName));
        Assert.Null(GameInstance.Error);
        // The held mutex counts as one other running copy.
        Assert.Equal(1, GameInstance.OthersRunning());
    }

    [Fact]
    public void ModSaveFilesGoToThisCopysFolder()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = root;
        var old = Path.Combine(root, "ancien.json");
        File.WriteAllText(old, "ancien");

        // PathOf places the file in the data root with SaveSlotApi.Prefix in front of its name.
        var path = SaveSlotApi.PathOf("b.json");
        Assert.Equal(Path.Combine(root, SaveSlotApi.Prefix + "b.json"), path);
        // Migrate moves the old file's contents to the new path and removes the original.
        SaveSlotApi.Migrate(old, "b.json");
        Assert.Equal("ancien", File.ReadAllText(path));
        Assert.False(File.Exists(old));

        // The version reads 0 after the reset, and BumpVersion adds one.
        Assert.Equal(0, SaveSlotApi.Version);
        SaveSlotApi.BumpVersion();
        Assert.Equal(1, SaveSlotApi.Version);
    }

    [Fact]
    public void PngSpritesPutTheBottomRowFirst()
    {
        // Two one-pixel greyscale rows, each with filter byte 0: the first is black, the second
        // white.
        var texture = PngLoader.LoadTexture(Png(1, 2, 0, [0, 0, 0, 255]));
        Assert.Equal((1, 2), (texture.width, texture.height));
        // Texture rows count from the bottom, so the PNG's last row ends up at y 0.
        Assert.Equal(Color.white, texture.GetPixel(0, 0));
        Assert.Equal(Color.black, texture.GetPixel(0, 1));
    }

    [Fact]
    public void SafeReportsEachErrorOnce()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // The same exception message twice is expected to print once, and a new message prints
            // again, giving two lines in all.
            for (var i = 0; i < 2; i++) Safe.Run("Test", () => throw new InvalidOperationException("une"));
            Safe.Run("Test", () => throw new InvalidOperationException("deux"));
        }
        finally
        {
            Console.SetOut(console);
        }
        var lines = output.ToString().Split('\n').Where(l => l.Contains("InvalidOperationException")).ToArray();
        Assert.Equal(2, lines.Length);

        // Prefix returns the callback's own result when it succeeds and true when it throws, so a
        // failing prefix lets Harmony run the original method.
        Assert.False(Safe.Prefix("Test", () => false));
        Assert.True(Safe.Prefix("Test", () => throw new InvalidOperationException("trois")));
    }

    [Fact]
    public void VanillaFlagIsSharedByTheProcess()
    {
        // The flag reads false after the reset and then follows each Set within the process.
        Assert.False(Vanilla.Active);
        Vanilla.Set(true);
        Assert.True(Vanilla.Active);
        Vanilla.Set(false);
        Assert.False(Vanilla.Active);
    }

    [Fact]
    public void Il2CppHelpers()
    {
        // Guid reads the BepInPlugin GUID of a plugin instance. With no chainloader left after the
        // reset, Plugins is empty.
        Assert.True(Il2CppUtil.IsPlayer(new Player()));
        Assert.Equal("test.coffre", Il2CppUtil.Guid(new TestBuilding()));
        Assert.Empty(Il2CppUtil.Plugins());
    }
}
