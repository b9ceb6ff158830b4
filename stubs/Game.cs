// Doublure des types du jeu, qu'aucun registre ne sert ici : ceux que nomment src/ et l'exemple,
// sans le jeu lui-même. Les types de bâtiment et de ressource ne sont que des numéros.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

public enum BuildType { }

public enum ResourceType { }

public class Build
{
    public struct ResourceTypeQuantity
    {
        public ResourceType resourceType;
        public int quantity;
    }
}

public class CraftMenu
{
    /// <summary>Table des coûts de craft du jeu, par type de bâtiment.</summary>
    public static Dictionary<BuildType, Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity>> _craftingCosts = [];

    // Hors rendu, le menu n'a rien à faire ; jamais incorporées, ces méthodes restent patchables.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Open() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshCostItems() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryPurchase() { }
}

public class SaveSystem
{
    private static string _gameFileName, _persistentFileName;

    /// <summary>Sauvegarde de la partie, dans le dossier des données tant que rien ne la déroute.</summary>
    public static string GameFileName
    {
        get => _gameFileName ?? Application.persistentDataPath + "/game.save";
        set => _gameFileName = value;
    }

    /// <summary>Sauvegarde persistante, dans le dossier des données tant que rien ne la déroute.</summary>
    public static string PersistentFileName
    {
        get => _persistentFileName ?? Application.persistentDataPath + "/persistent.save";
        set => _persistentFileName = value;
    }
}

public class Driller : Il2CppObjectBase;

public class Player : Driller;
