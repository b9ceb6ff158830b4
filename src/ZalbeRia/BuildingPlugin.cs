using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using LanteFen;

namespace ZalbeRia;

/// <summary>
/// Base commune des mods d'un bâtiment : un plugin = une classe héritée qui fournit
/// la définition.
/// </summary>
public abstract class BuildingPlugin : BasePlugin
{
    internal static BuildingDefinition Definition; // partagée : un mod ne charge qu'un bâtiment
    internal static ConfigEntry<bool> Enabled;
    internal static ManualLogSource Logger;

    internal abstract BuildingDefinition CreateDefinition();

    /// <summary>Type de bâtiment ajouté.</summary>
    public BuildType BuildingType => Definition.Type;

    /// <summary>Nom du bâtiment ajouté.</summary>
    public string BuildingName => Definition.Name;

    /// <summary>Réglages supplémentaires d'un bâtiment ; rien par défaut.</summary>
    protected virtual void BindConfig() { }

    public override void Load()
    {
        Logger = Log;
        // Set first because the config description and the sprite loader read it.
        Definition = CreateDefinition();
        Enabled = Config.Bind("Batiment", "Enabled", true, "Ajoute " + Definition.NameFr + " au menu de craft.");
        BindConfig();
        var guid = Il2CppUtil.Guid(this);
        // Sauvegarde propre à ce bâtiment, identifiée par son type.
        BuildingStore.Name = $"building_{(int)Definition.Type}.json";
        BuildingStore.OldPath = System.IO.Path.Combine(Paths.BepInExRootPath, "ZalbeRia", $"{(int)Definition.Type}.json");
        BuildingSprites.Load(GetType().Assembly);
        // Patches every Harmony class in the subclass's assembly.
        new Harmony(guid).PatchAll(GetType().Assembly);
        // A separate Harmony id for cost patches; CraftCosts returns without patching if another
        // mod already owns craft costs.
        CraftCosts.Install(new Harmony(guid + ".craft"), guid);
        if (Enabled.Value) CraftCosts.AddRecipe(Definition.Type, Definition.Recipe);
        Log.LogInfo($"Bâtiment {Definition.NameFr} chargé (id {(int)Definition.Type}, modèle {Definition.Template})");
    }

    /// <summary>Indique si le type est celui du bâtiment ajouté par ce mod.</summary>
    internal static bool Is(BuildType type) => Definition != null && type == Definition.Type;
}
