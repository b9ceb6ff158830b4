using System;
using System.IO;
using System.Threading;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Exemplaires du jeu sur un même PC : chaque exemplaire après le premier reçoit
/// son propre dossier de sauvegardes.
/// </summary>
internal static class GameInstance
{
    private const string IndexKey = "evrivik.instance.index";
    private const string MutexKey = "evrivik.instance.mutex";
    private const string ErrorKey = "evrivik.instance.error";
    private const string MutexName = "EVRIVIK_SpaceCatDigger_Instance_";

    /// <summary>Nombre maximal d'exemplaires pris en charge.</summary>
    public const int Max = 4;

    /// <summary>Numéro de l'exemplaire en cours : 0 pour le premier, 1 pour le deuxième, etc.</summary>
    public static int Index
    {
        get
        {
            // The first call picks the index and caches it in the app domain, so every mod in the
            // process gets the same number and the mutexes are created only once.
            if (AppDomain.CurrentDomain.GetData(IndexKey) is int known) return known;
            var index = 0;
            Mutex mutex = null;
            for (; index < Max; index++)
            {
                // Named mutexes are system-wide: the first free name in 0 to 3 gives this copy's
                // index.
                var candidate = new Mutex(false, MutexName + index, out var created);
                if (created)
                {
                    // Ce mutex tombe avec le processus : si un autre exemplaire s'ouvre,
                    // il le reconnaît et prend son propre dossier.
                    mutex = candidate;
                    break;
                }
                // A name already held belongs to another running copy; release our handle and try
                // the next.
                candidate.Dispose();
            }
            // Kept in the app domain so the mutex stays referenced and its name stays held for the
            // process lifetime.
            AppDomain.CurrentDomain.SetData(MutexKey, mutex);
            // When all four names are taken the loop ends at 4 with no mutex; that copy still gets
            // its own folder, "coop_test_5".
            AppDomain.CurrentDomain.SetData(IndexKey, index);
            if (index > 0) PrepareTestSaves(index);
            return index;
        }
    }

    /// <summary>Exemplaire secondaire sur ce PC.</summary>
    public static bool IsTest => Index > 0;

    /// <summary>Suffixe de l'exemplaire, vide pour le premier.</summary>
    public static string Suffix => IsTest ? "_test" + (Index + 1) : "";

    /// <summary>Dossier des sauvegardes de cet exemplaire.</summary>
    public static string SaveDirectory => DirectoryOf(Index);

    /// <summary>
    /// Motif si l'isolement de sauvegarde a échoué.
    /// En ce cas le deuxième exemplaire a sûrement écrit dans la vraie sauvegarde :
    /// il faut le couper avant de perdre la partie.
    /// </summary>
    public static string Error => AppDomain.CurrentDomain.GetData(ErrorKey) as string;

    /// <summary>
    /// Index 1 maps to "coop_test_2", matching the "_test2" suffix.
    /// </summary>
    private static string DirectoryOf(int index) => index <= 0
        ? Application.persistentDataPath
        : Path.Combine(Application.persistentDataPath, "coop_test_" + (index + 1));

    /// <summary>Autres exemplaires présents sur ce PC.</summary>
    public static int OthersRunning()
    {
        var me = Index;
        var others = 0;
        for (var i = 0; i < Max; i++)
            if (i != me && Mutex.TryOpenExisting(MutexName + i, out var other))
            {
                other.Dispose();
                others++;
            }
        return others;
    }

    /// <summary>
    /// Prépare le dossier de l'exemplaire : y copie la sauvegarde persistante et les
    /// fichiers des mods, puis y déroute les chemins de sauvegarde du jeu.
    /// </summary>
    private static void PrepareTestSaves(int index)
    {
        var log = BepInEx.Logging.Logger.CreateLogSource("EVRIVIK Instance");
        try
        {
            var source = Application.persistentDataPath;
            var dir = DirectoryOf(index);
            Directory.CreateDirectory(dir);
            // Vide le dossier avant la copie.
            foreach (var stale in Directory.GetFiles(dir)) File.Delete(stale);
            foreach (var file in Directory.GetFiles(source))
            {
                var name = Path.GetFileName(file);
                // Only the persistent save and prefixed mod files are copied; game.save is not,
                // and the folder was emptied, so this copy starts without a game save.
                if (name == "persistent.save" || name.StartsWith(SaveSlotApi.Prefix, StringComparison.Ordinal))
                    File.Copy(file, Path.Combine(dir, name), true);
            }
            var gameFile = dir + "/game.save";
            var persistentFile = dir + "/persistent.save";
            SaveSystem.GameFileName = gameFile;
            SaveSystem.PersistentFileName = persistentFile;
            // Reads the paths back: setters that did not take effect count as a failure.
            if (SaveSystem.GameFileName != gameFile || SaveSystem.PersistentFileName != persistentFile)
                throw new InvalidOperationException("chemins de sauvegarde du jeu non modifiables");
            log.LogInfo($"Exemplaire n° {index + 1} du jeu sur ce PC : sauvegarde de test dans {dir}");
        }
        catch (Exception e)
        {
            // Error then exposes the message to any mod in the process.
            AppDomain.CurrentDomain.SetData(ErrorKey, e.Message);
            log.LogError($"Exemplaire n° {index + 1} : sauvegarde de test impossible ({e.Message}). CET EXEMPLAIRE ÉCRIT DANS LA VRAIE SAUVEGARDE.");
        }
    }
}
