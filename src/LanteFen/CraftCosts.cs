using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Coûts de craft : un seul mod propriétaire par processus les ajuste.
/// CraftMenu._craftingCosts est un champ statique modifié en place : chaque mod
/// qui l'ajusterait appliquerait sa réduction par-dessus celle des autres.
/// </summary>
internal static class CraftCosts
{
    private const string OwnerKey = "evrivik.craft.owner";
    private const string ProvidersKey = "evrivik.craft.providers";
    // Plancher du facteur : les réductions cumulées ne descendent pas au-dessous.
    private const float MinFactor = 0.25f;
    private const int MaxBuildId = 512;

    /// <summary>
    /// Souscrit une source de réduction : renvoie la fraction retirée de 0 à 1 (0 : aucune).
    /// Tous les mods partagent le même dictionnaire : il vit dans le domaine d'application,
    /// chargé une fois par processus.
    /// </summary>
    public static void RegisterDiscount(string id, Func<float> discount)
    {
        // The app domain object is shared by every mod in the process, so locking it serialises
        // registration across mods.
        lock (AppDomain.CurrentDomain)
        {
            var providers = AppDomain.CurrentDomain.GetData(ProvidersKey) as Dictionary<string, Func<float>>
                ?? [];
            // Registering the same id again replaces its earlier function.
            providers[id] = discount;
            AppDomain.CurrentDomain.SetData(ProvidersKey, providers);
        }
    }

    /// <summary>Facteur appliqué aux coûts : produit des souscriptions, puis plancher.</summary>
    public static float Factor
    {
        get
        {
            var factor = 1f;
            if (AppDomain.CurrentDomain.GetData(ProvidersKey) is Dictionary<string, Func<float>> providers)
                foreach (var discount in providers.Values)
                {
                    // Each discount is clamped to 0 to 0.9; a provider that throws counts as no
                    // discount. Example: 0.2 and 0.5 give 0.8 × 0.5 = 0.4.
                    try { factor *= 1f - Mathf.Clamp(discount(), 0f, 0.9f); }
                    catch (Exception) { }
                }
            // Three discounts of 0.5 give 0.125, raised to 0.25.
            return Mathf.Max(MinFactor, factor);
        }
    }
    private static readonly Dictionary<int, int[]> Originals = [];
    private static float _appliedFactor = 1f;
    private static bool _isOwner;

    public static void Install(Harmony harmony, string owner)
    {
        lock (AppDomain.CurrentDomain)
        {
            // The first mod to install becomes owner; later ones return before patching, so costs
            // are scaled once.
            if (AppDomain.CurrentDomain.GetData(OwnerKey) != null) return;
            AppDomain.CurrentDomain.SetData(OwnerKey, owner);
            _isOwner = true;
        }

        var sync = new HarmonyMethod(typeof(CraftCosts), nameof(SyncPrefix));
        foreach (var name in new[] { "Open", "RefreshCostItems", "TryPurchase" })
        {
            var method = AccessTools.Method(typeof(CraftMenu), name);
            if (method != null) harmony.Patch(method, prefix: sync);
        }
    }

    private static void SyncPrefix() => Safe.Run("Coûts de craft", Sync);

    public static void Sync()
    {
        // Non-owners never touch the shared cost table.
        if (!_isOwner) return;
        var costs = CraftMenu._craftingCosts;
        if (costs == null) return;
        var factor = Factor;
        var changed = !Mathf.Approximately(factor, _appliedFactor);

        // Build types are scanned by number up to 512; higher ids are never scaled.
        for (var i = 0; i < MaxBuildId; i++)
        {
            var type = (BuildType)i;
            if (!costs.ContainsKey(type)) continue;
            var list = costs[type];
            // Keeping originals makes the factor apply to base costs instead of compounding.
            // Example: base 10 at 0.5 gives 5, and back at factor 1 it is 10 again.
            if (!Originals.TryGetValue(i, out var original) || original.Length != list.Count)
            {
                // Mémorise les coûts d'origine, à nouveau si la liste a changé de taille.
                original = new int[list.Count];
                for (var j = 0; j < list.Count; j++) original[j] = list[j].quantity;
                Originals[i] = original;
                changed = true;
            }
            if (!changed) continue;
            for (var j = 0; j < list.Count; j++)
            {
                var item = list[j];
                // Rounds up and never below 1: base 3 at 0.25 gives 0.75, so 1.
                item.quantity = factor >= 1f ? original[j] : Mathf.Max(1, Mathf.CeilToInt(original[j] * factor));
                list[j] = item;
            }
        }
        _appliedFactor = factor;
    }

    /// <summary>Enregistre le coût de craft d'un bâtiment (type natif ou nouveau type).</summary>
    public static void AddRecipe(BuildType type, params (ResourceType resource, int quantity)[] ingredients)
    {
        var costs = CraftMenu._craftingCosts;
        var list = new Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity>();
        foreach (var (resource, quantity) in ingredients)
            list.Add(new Build.ResourceTypeQuantity { resourceType = resource, quantity = quantity });
        // Replaces any existing recipe for the type; its originals are taken again at the next sync.
        costs[type] = list;
        Originals.Remove((int)type);
    }
}
