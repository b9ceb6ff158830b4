namespace ZalbeRia;

/// <summary>Sauvegarde propre au bâtiment du mod, fixée au chargement par BuildingPlugin.</summary>
internal static class BuildingStore
{
    /// <summary>Nom du fichier de sauvegarde du bâtiment, tel que le prend SaveSlotApi.PathOf.</summary>
    public static string Name;

    /// <summary>Ancien emplacement du fichier sous BepInEx/ZalbeRia, tel que le prend SaveSlotApi.Migrate.</summary>
    public static string OldPath;
}
