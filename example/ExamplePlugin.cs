/*
 * Defines a building mod that takes template type 12 as its base and adds new type 300, with
 * French and English texts, a two-entry recipe and a capacity of 200.
 */
using BepInEx;
using ZalbeRia;

namespace Example;

/// <summary>Mod d'exemple : un coffre de minerai, variante d'un bâtiment natif.</summary>
[BepInPlugin("exemple.coffre", "Coffre de minerai", "1.0.0")]
public class ExamplePlugin : BuildingPlugin
{
    /// <summary>
    /// Each recipe entry pairs a resource type with a quantity, so this building costs 12 of
    /// resource 1 and 3 of resource 4.
    /// </summary>
    internal override BuildingDefinition CreateDefinition() => new()
    {
        Type = (BuildType)300,
        Template = (BuildType)12,
        NameFr = "Coffre de minerai",
        NameEn = "Ore chest",
        DescriptionFr = "Range le minerai extrait.",
        DescriptionEn = "Stores mined ore.",
        Recipe = [((ResourceType)1, 12), ((ResourceType)4, 3)],
        Capacity = 200,
    };
}
