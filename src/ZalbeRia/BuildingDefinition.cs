using UnityEngine;

namespace ZalbeRia;

/// <summary>Décrit un bâtiment ajouté au jeu. Tous les bâtiments sont des variantes d'un bâtiment natif.</summary>
internal class BuildingDefinition
{
    /// <summary>Identifiant du type choisi par le mod.</summary>
    public BuildType Type;

    /// <summary>Type natif du jeu dont le bâtiment prend le comportement et le sprite.</summary>
    public BuildType Template;

    /// <summary>Nom du bâtiment en français.</summary>
    public string NameFr;
    /// <summary>Nom anglais.</summary>
    public string NameEn;
    /// <summary>Description en français.</summary>
    public string DescriptionFr;
    /// <summary>Description en anglais.</summary>
    public string DescriptionEn;

    /// <summary>Nom du bâtiment dans la langue active du joueur.</summary>
    public string Name => LanteFen.Lang.Pick(NameFr, NameEn);
    /// <summary>Description affichée, dans la langue active du joueur.</summary>
    public string Description => LanteFen.Lang.Pick(DescriptionFr, DescriptionEn);

    /// <summary>Coût de craft : couples (ressource, quantité).</summary>
    public (ResourceType resource, int quantity)[] Recipe;

    /// <summary>Capacité de stockage, 0 pour un bâtiment sans stockage.</summary>
    public int Capacity;

    /// <summary>Rang minimum de la progression pour crafter ce bâtiment (1 par défaut).</summary>
    public int MinTier = 1;

    /// <summary>Teinte du bâtiment.</summary>
    public Color Tint = Color.white;
    /// <summary>Appelé au placement avec l'instance créée.</summary>
    public System.Action<Build> OnSpawn;

    /// <summary>Couleur de l'icône générée quand aucun sprite n'est fourni.</summary>
    public Color IconColor = new(0.9f, 0.7f, 0.2f);
}
