/*
 * Wraps patch bodies so that an exception is logged and swallowed instead of reaching the game.
 * Run is for plain actions and Prefix for Harmony prefixes.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace LanteFen;

/// <summary>
/// Exécution sûre des patchs Harmony : une exception est consignée une seule fois
/// et le jeu continue.
/// </summary>
internal static class Safe
{
    private static readonly ManualLogSource Log = Logger.CreateLogSource("EVRIVIK Safe");
    private static readonly HashSet<string> Reported = [];

    public static void Run(string where, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Report(where, e);
        }
    }

    public static bool Prefix(string where, Func<bool> prefix)
    {
        try
        {
            return prefix();
        }
        catch (Exception e)
        {
            Report(where, e);
            // Returning true lets Harmony still run the original method when the prefix throws.
            return true;
        }
    }

    private static void Report(string where, Exception e)
    {
        // The key joins the location, the exception type and the message. A repeat of the same
        // failure makes Add return false and logs nothing.
        if (Reported.Add(where + e.GetType().Name + e.Message))
            Log.LogError($"{where} : {e.GetType().Name} : {e.Message} (ignoré, le jeu continue)\n{e.StackTrace}");
    }
}
