/*
 * Runs the example mod outside the game. It points the game's data folder and the BepInEx root at
 * a working folder, takes the locale from the system UI culture, loads the plugins in this
 * assembly through the IL2CPP chainloader and opens the craft menu. It then prints what the loaded
 * building mod registered. The menu is opened before printing, so the printed cost table is the
 * one the menu applied.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using LanteFen;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using ZalbeRia;

namespace Example;

/// <summary>Rôle de l'hôte : le jeu et BepInEx chargent le mod d'exemple, puis le menu de craft s'ouvre.</summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        // The first argument, if given, names the data folder; otherwise a fixed folder under the
        // system temp path is used, made absolute before anything is joined to it.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "zalberia-exemple"));
        Directory.CreateDirectory(Application.persistentDataPath);
        Paths.BepInExRootPath = Path.Combine(Application.persistentDataPath, "BepInEx");
        LocalizationSettings.SelectedLocale = new Locale(CultureInfo.CurrentUICulture.Name);
        IL2CPPChainloader.Instance = new IL2CPPChainloader();
        IL2CPPChainloader.Instance.LoadPlugins(typeof(Program).Assembly);
        // Opening the menu is what applies any discount factor to the cost table printed below.
        new CraftMenu().Open();

        // Single throws unless exactly one plugin was loaded, so a second plugin in this assembly
        // stops the example here.
        var plugin = (BuildingPlugin)Il2CppUtil.Plugins().Single().Instance;
        Console.WriteLine("Plugins : " + string.Join(", ", Il2CppUtil.Plugins().Select(p => $"{p.Metadata.GUID} {p.Metadata.Version}")));
        Console.WriteLine($"Bâtiment : {(int)plugin.BuildingType} {plugin.BuildingName}");
        Console.WriteLine("Coût : " + string.Join(", ", CraftMenu._craftingCosts[plugin.BuildingType].Select(c => $"{c.quantity} × ressource {(int)c.resourceType}")));
        Console.WriteLine($"Sprites : icône {BuildingSprites.Icon.rect.width}×{BuildingSprites.Icon.rect.height}, sol {BuildingSprites.World.rect.width}×{BuildingSprites.World.rect.height}");
        Console.WriteLine($"Exemplaire : index {GameInstance.Index}, suffixe « {GameInstance.Suffix} », dossier {GameInstance.SaveDirectory}, autres {GameInstance.OthersRunning()}, erreur {GameInstance.Error ?? "aucune"}");
        Console.WriteLine($"Sauvegardes du jeu : {SaveSystem.GameFileName}, {SaveSystem.PersistentFileName}");
        // Waits for Enter so the printed output stays visible.
        Console.ReadLine();
    }
}
