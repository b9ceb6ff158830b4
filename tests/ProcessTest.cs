/*
 * Supplies the base for the test classes: a test building that loads as a mod, helpers to read
 * private constants, to build and read cost lists and to assemble PNG files, and a reset that runs
 * after each test. Discounts, ownership, patches and domain data are process-wide. Every test
 * class therefore derives from ProcessTest and joins one xUnit collection, so no two tests run in
 * parallel, and Dispose puts that state back to its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using LanteFen;
using UnityEngine.Localization.Settings;
using Xunit;
using ZalbeRia;

namespace Tests;

/// <summary>Bâtiment de test, chargé par le chargeur comme un mod.</summary>
[BepInPlugin("test.coffre", "Coffre de test", "1.0")]
public class TestBuilding : BuildingPlugin
{
    /// <summary>
    /// Its recipe, 5 of resource 2 and 1 of resource 3, is what the loading test finds under type
    /// 300.
    /// </summary>
    internal override BuildingDefinition CreateDefinition() => new()
    {
        Type = (BuildType)300,
        NameFr = "Coffre",
        NameEn = "Chest",
        Recipe = [((ResourceType)2, 5), ((ResourceType)3, 1)],
    };
}

/// <summary>
/// Les tests partagent l'état du processus (données du domaine, patchs, champs statiques) :
/// une seule collection, remise à zéro après chaque test.
/// </summary>
[Collection("Processus")]
public abstract class ProcessTest : IDisposable
{
    /// <summary>
    /// Created once per process and shared by every test, so files written here can outlive the
    /// test that wrote them.
    /// </summary>
    protected static readonly string Temp = Directory.CreateTempSubdirectory().FullName;

    /// <summary>Clé du domaine ou constante privée d'une classe de LanteFen, sans la recopier.</summary>
    protected static string Const(Type type, string name) => (string)AccessTools.Field(type, name).GetValue(null);

    /// <summary>
    /// Only quantities are set; every entry keeps the default resource type, which the scaling
    /// assertions never read.
    /// </summary>
    protected static Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity> Costs(params int[] quantities)
    {
        var list = new Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity>();
        list.AddRange(quantities.Select(q => new Build.ResourceTypeQuantity { quantity = q }));
        return list;
    }

    /// <summary>
    /// Reads the current quantities of one building type, which are scaled if a sync or menu
    /// opening has applied a factor.
    /// </summary>
    protected static int[] Quantities(int type) => CraftMenu._craftingCosts[(BuildType)type].Select(c => c.quantity).ToArray();

    /// <summary>PNG de test ; ses données compressées sont coupées en deux IDAT, sans CRC.</summary>
    protected static byte[] Png(int width, int height, int colorType, byte[] rows, byte[] palette = null,
        byte[] transparency = null, byte depth = 8, byte interlace = 0)
    {
        // Starts with the PNG signature. Each chunk then gets its length, its four-letter type,
        // its data and four zero bytes in the CRC slot; reversing BitConverter's bytes gives
        // big-endian order on a little-endian machine.
        var png = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10 };
        void Chunk(string type, byte[] data)
        {
            png.AddRange(BitConverter.GetBytes(data.Length).Reverse());
            png.AddRange(type.Select(c => (byte)c));
            png.AddRange(data);
            png.AddRange(new byte[4]);
        }
        // IHDR holds width, height, bit depth and colour type, then compression and filter method
        // 0, then the interlace flag.
        Chunk("IHDR", [.. BitConverter.GetBytes(width).Reverse(), .. BitConverter.GetBytes(height).Reverse(), depth, (byte)colorType, 0, 0, interlace]);
        if (palette != null) Chunk("PLTE", palette);
        if (transparency != null) Chunk("tRNS", transparency);
        var packed = new MemoryStream();
        // The zlib stream is disposed before packed is read, so the compressed data is complete.
        using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal)) zlib.Write(rows);
        var idat = packed.ToArray();
        // Splitting the compressed data across two IDAT chunks makes the decoder join them before
        // inflating.
        Chunk("IDAT", idat[..(idat.Length / 2)]);
        Chunk("IDAT", idat[(idat.Length / 2)..]);
        Chunk("IEND", []);
        return [.. png];
    }

    public void Dispose()
    {
        foreach (var type in new[] { typeof(CraftCosts), typeof(GameInstance), typeof(SaveSlotApi), typeof(Vanilla) })
            foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.IsLiteral && f.Name.EndsWith("Key")))
            {
                // Each private constant ending in Key names a domain slot. Whatever that slot
                // holds is disposed if it can be, then cleared.
                var key = (string)field.GetValue(null);
                (AppDomain.CurrentDomain.GetData(key) as IDisposable)?.Dispose();
                AppDomain.CurrentDomain.SetData(key, null);
            }
        // UnpatchAll with no id removes the patches of every Harmony instance, not only this one.
        new Harmony("test.remise").UnpatchAll();
        // CraftCosts' private statics go back to not owning, a factor of 1 and no recorded base
        // costs, so the next test's Sync starts fresh.
        var craft = Traverse.Create(typeof(CraftCosts));
        craft.Field("_isOwner").SetValue(false);
        craft.Field("_appliedFactor").SetValue(1f);
        craft.Field<Dictionary<int, int[]>>("Originals").Value.Clear();
        CraftMenu._craftingCosts.Clear();
        // Save file names, locale and chainloader are set back to null for the next test.
        SaveSystem.GameFileName = SaveSystem.PersistentFileName = null;
        LocalizationSettings.SelectedLocale = null;
        IL2CPPChainloader.Instance = null;
    }
}
