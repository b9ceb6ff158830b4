using System;
using System.IO;

namespace LanteFen;

/// <summary>
/// Où les mods écrivent leurs sauvegardes, avec le numéro d'exemplaire appliqué
/// (le câblage de l'exemplaire vit dans LanteFen.GameInstance).
/// </summary>
internal static class SaveSlotApi
{
    private const string VersionKey = "evrivik.saveslot.version";

    /// <summary>Préfixe réservé aux fichiers des mods EVRIVIK pour sauvegardes.</summary>
    public const string Prefix = "evrivik_";

    /// <summary>Dossier des sauvegardes de cet exemplaire du jeu.</summary>
    public static string Directory => GameInstance.SaveDirectory;

    /// <summary>Chemin d'un fichier de mod pour sauvegardes.</summary>
    public static string PathOf(string name) => Path.Combine(Directory, Prefix + name);

    /// <summary>
    /// Numéro de version partagé : un mod qui modifie les données d'une sauvegarde
    /// l'incrémente, et les autres rechargent leurs sessions.
    /// </summary>
    public static int Version => AppDomain.CurrentDomain.GetData(VersionKey) is int v ? v : 0;

    /// <summary>
    /// Starts from 0 when nothing is stored yet, so the first bump gives 1.
    /// </summary>
    public static void BumpVersion() => AppDomain.CurrentDomain.SetData(VersionKey, Version + 1);

    /// <summary>
    /// Range un ancien fichier de mod dans le dossier des sauvegardes, s'il n'y est pas déjà.
    /// </summary>
    public static void Migrate(string oldPath, string name)
    {
        // Any I/O error is swallowed and the migration is simply not done.
        try
        {
            // Goes through PathOf, so the file lands in this game copy's folder with the reserved
            // prefix.
            var dest = PathOf(name);
            // Never overwrites: if the destination already exists, the old file stays where it is.
            if (File.Exists(oldPath) && !File.Exists(dest))
                File.Move(oldPath, dest);
        }
        catch (Exception)
        {
        }
    }
}
