/*
 * Shared IL2CPP helpers: a player check on a driller, a plugin's GUID read from its BepInEx
 * metadata, and the loaded plugins.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.InteropTypes;

namespace LanteFen;

/// <summary>Utilitaires d'interopérabilité IL2CPP partagés entre les mods.</summary>
internal static class Il2CppUtil
{
    /// <summary>
    /// TryCast gives null when the runtime type is not Player, so a null or non-player driller
    /// yields false.
    /// </summary>
    public static bool IsPlayer(Driller driller) => driller != null && driller.TryCast<Player>() != null;

    /// <summary>GUID d'un plugin.</summary>
    public static string Guid(BasePlugin plugin) => MetadataHelper.GetMetadata(plugin).GUID;

    /// <summary>Plugins chargés.</summary>
    public static IEnumerable<PluginInfo> Plugins()
    {
        // Before the chainloader exists, the sequence is simply empty.
        if (IL2CPPChainloader.Instance == null) yield break;
        foreach (var info in IL2CPPChainloader.Instance.Plugins.Values) yield return info;
    }
}
