using System;

namespace LanteFen;

/// <summary>Mode vanilla, partagé entre les mods chargés dans le domaine d'application.</summary>
internal static class Vanilla
{
    private const string Key = "evrivik.vanilla";

    /// <summary>
    /// Unset or non-boolean data reads as false; the flag is per process.
    /// </summary>
    public static bool Active => AppDomain.CurrentDomain.GetData(Key) is true;

    public static void Set(bool active) => AppDomain.CurrentDomain.SetData(Key, active);
}
