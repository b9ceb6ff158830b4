// Doublure d'UnityEngine.Localization, paquet du moteur qu'aucun registre ne sert ici :
// la langue choisie, nulle tant que l'hôte ne l'a pas fixée.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier(string code)
    {
        /// <summary>Code de langue, « fr-FR » par exemple.</summary>
        public string Code { get; } = code;
    }

    public class Locale(string code)
    {
        public LocaleIdentifier Identifier { get; } = new(code);
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
    }
}
