/*
 * Pins down the rules the jobs rely on. A discount key registered twice keeps only the later
 * provider, and Sync scales from recorded base costs while taking in entries added later. Only the
 * first installer owns and patches the menu, and a game copy takes its index and folder from the
 * mutexes already held. Migrate keeps existing files. The PNG decoder is checked for each colour
 * type, each filter and each error case.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using LanteFen;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>Les règles sur lesquelles reposent les tâches.</summary>
public class RuleTests : ProcessTest
{
    [Fact]
    public void RegisteringADiscountAgainReplacesIt()
    {
        // The second registration under d replaces the first, so the factor is 1 − 0.2 = 0.8
        // rather than 0.5 × 0.8.
        CraftCosts.RegisterDiscount("d", () => 0.5f);
        CraftCosts.RegisterDiscount("d", () => 0.2f);
        Assert.Equal(0.8f, CraftCosts.Factor, 5);
    }

    [Fact]
    public void SyncScalesTheBaseCosts()
    {
        var discount = 0.5f;
        CraftMenu._craftingCosts[(BuildType)1] = Costs(10, 3, 0);
        CraftCosts.Install(new Harmony("test.craft"), "test");
        CraftCosts.RegisterDiscount("d", () => discount);
        CraftCosts.Sync();

        // A zero discount restores the recorded bases 10, 3 and 0 exactly, so scaling does not
        // compound across syncs.
        discount = 0f;
        CraftCosts.Sync();
        Assert.Equal([10, 3, 0], Quantities(1));

        // An entry added after a sync takes its current value, 4, as its base and halves to 2,
        // while the others go back to 5, 2 and 1.
        CraftMenu._craftingCosts[(BuildType)1].Add(new Build.ResourceTypeQuantity { quantity = 4 });
        discount = 0.5f;
        CraftCosts.Sync();
        Assert.Equal([5, 2, 1, 2], Quantities(1));
    }

    [Fact]
    public void OnlyTheOwnerSyncsAndPatches()
    {
        // The first install takes ownership; a second install under another id patches nothing.
        CraftCosts.Install(new Harmony("test.premier"), "premier");
        var second = new Harmony("test.second");
        CraftCosts.Install(second, "second");
        Assert.Empty(second.GetPatchedMethods());

        // With ownership dropped, the patch already in place leaves the table unscaled when the
        // menu opens.
        Traverse.Create(typeof(CraftCosts)).Field("_isOwner").SetValue(false);
        CraftMenu._craftingCosts[(BuildType)1] = Costs(10);
        CraftCosts.RegisterDiscount("d", () => 0.5f);
        new CraftMenu().Open();
        Assert.Equal([10], Quantities(1));
    }

    [Fact]
    public void TheFirstGameCopyUsesThePersistentFolder()
    {
        // With no mutex held, this process is index 0, keeps an empty suffix and saves straight
        // into the data folder, and it counts no other copy.
        Application.persistentDataPath = Temp;
        Assert.Equal((0, "", Temp), (GameInstance.Index, GameInstance.Suffix, GameInstance.SaveDirectory));
        Assert.Equal(Temp + "/game.save", SaveSystem.GameFileName);
        Assert.Equal(0, GameInstance.OthersRunning());
    }

    [Fact]
    public void AFailedCopySetsError()
    {
        var file = Path.Combine(Temp, "fichier");
        File.WriteAllText(file, "");
        // The data path is a file, so no copy folder can be made under it. The index is still 1,
        // and the failure shows in Error rather than as a thrown exception.
        Application.persistentDataPath = file;
        using var first = new System.Threading.Mutex(false, Const(typeof(GameInstance), "MutexName") + 0);

        Assert.Equal(1, GameInstance.Index);
        Assert.NotNull(GameInstance.Error);
    }

    [Fact]
    public void MigrateNeverOverwritesAndIgnoresAMissingFile()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = root;
        var old = Path.Combine(root, "ancien.json");
        File.WriteAllText(old, "ancien");
        File.WriteAllText(SaveSlotApi.PathOf("c.json"), "actuel");

        // The target already exists, so Migrate leaves both files as they were, and a missing
        // source creates nothing.
        SaveSlotApi.Migrate(old, "c.json");
        SaveSlotApi.Migrate(Path.Combine(root, "absent.json"), "d.json");
        Assert.Equal("actuel", File.ReadAllText(SaveSlotApi.PathOf("c.json")));
        Assert.True(File.Exists(old));
        Assert.False(File.Exists(SaveSlotApi.PathOf("d.json")));
    }

    [Theory]
    [InlineData(0, new byte[] { 0, 7 }, new byte[] { 7, 7, 7, 255 })]
    [InlineData(2, new byte[] { 0, 1, 2, 3 }, new byte[] { 1, 2, 3, 255 })]
    [InlineData(3, new byte[] { 0, 0, 1 }, new byte[] { 1, 2, 3, 9, 4, 5, 6, 255 })]
    [InlineData(4, new byte[] { 0, 7, 8 }, new byte[] { 7, 7, 7, 8 })]
    [InlineData(6, new byte[] { 0, 1, 2, 3, 4 }, new byte[] { 1, 2, 3, 4 })]
    public void PngColourTypesGiveRgba(int colorType, byte[] rows, byte[] rgba)
    {
        // The width is the pixel count of the expected RGBA. Palette and tRNS are passed every
        // time, but only type 3 shows them: index 0 maps to 1, 2, 3 with alpha 9, and index 1 maps
        // to 4, 5, 6 with alpha 255 because it has no tRNS entry.
        var png = Png(rgba.Length / 4, 1, colorType, rows, palette: [1, 2, 3, 4, 5, 6], transparency: [9]);
        Assert.Equal(rgba, PngLoader.Decode(png, out _, out _));
    }

    [Theory]
    [InlineData(0, 140, 150, 200)]
    [InlineData(1, 140, 34, 234)]
    [InlineData(2, 170, 44, 184)]
    [InlineData(3, 155, 46, 87)]
    [InlineData(4, 170, 64, 94)]
    public void PngFiltersUseTheirNeighbours(byte filter, byte first, byte second, byte third)
    {
        // Paeth picks up, then left, then up-left on this row.
        var grey = PngLoader.Decode(Png(3, 2, 0, [0, 30, 150, 240, filter, 140, 150, 200]), out _, out _);
        // Row 0 is 30, 150, 240, unfiltered, and row 1's raw bytes 140, 150, 200 are undone by its
        // filter modulo 256. Sub gives 140, 150 + 140 → 34, 200 + 34 → 234. Average gives 140 + 15
        // = 155, 150 + (155 + 150) / 2 → 46, 200 + (46 + 240) / 2 → 87. Skip(12) passes row 0's
        // three RGBA pixels, and every fourth byte after that is the grey value.
        Assert.Equal([first, second, third], grey.Skip(12).Where((_, i) => i % 4 == 0));
    }

    [Theory]
    [InlineData("signature", typeof(InvalidDataException))]
    [InlineData("tronqué", typeof(InvalidDataException))]
    [InlineData("16 bits", typeof(NotSupportedException))]
    [InlineData("entrelacé", typeof(NotSupportedException))]
    [InlineData("type 5", typeof(NotSupportedException))]
    [InlineData("vide", typeof(InvalidDataException))]
    [InlineData("sans palette", typeof(InvalidDataException))]
    [InlineData("hors palette", typeof(InvalidDataException))]
    [InlineData("incomplet", typeof(InvalidDataException))]
    [InlineData("filtre", typeof(InvalidDataException))]
    public void PngErrors(string fault, Type error)
    {
        // Each fault spoils one part of a valid 1×1 greyscale file. The faults are the first
        // signature byte, a cut at 30 bytes inside IHDR (which ends at 33), 16-bit depth,
        // interlacing, colour type 5, zero width, indexed colour without PLTE, index 1 against a
        // one-entry palette, width 2 with data for one pixel, and filter byte 5.
        byte[] grey = [0, 7];
        var png = fault switch
        {
            "signature" => [0, .. Png(1, 1, 0, grey)[1..]],
            "tronqué" => Png(1, 1, 0, grey)[..30],
            "16 bits" => Png(1, 1, 0, grey, depth: 16),
            "entrelacé" => Png(1, 1, 0, grey, interlace: 1),
            "type 5" => Png(1, 1, 5, grey),
            "vide" => Png(0, 1, 0, grey),
            "sans palette" => Png(1, 1, 3, grey),
            "hors palette" => Png(1, 1, 3, [0, 1], palette: [1, 2, 3]),
            "incomplet" => Png(2, 1, 0, grey),
            _ => Png(1, 1, 0, [5, 7]),
        };
        // Well-formed files using unsupported features raise NotSupportedException; damaged files
        // raise InvalidDataException.
        Assert.IsType(error, Record.Exception(() => PngLoader.Decode(png, out _, out _)));
    }

    [Fact]
    public void OnlyAPlayerIsAPlayer()
    {
        // Other types, such as Driller, and null both give false.
        Assert.False(Il2CppUtil.IsPlayer(new Driller()));
        Assert.False(Il2CppUtil.IsPlayer(null));
    }
}
