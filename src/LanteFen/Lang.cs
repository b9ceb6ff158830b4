using UnityEngine.Localization.Settings;

namespace LanteFen;

/// <summary>
/// Langue du joueur : français si la langue choisie commence par « fr », anglais sinon.
/// </summary>
internal static class Lang
{
    public static bool IsFrench
    {
        get
        {
            try
            {
                var locale = LocalizationSettings.SelectedLocale?.Identifier.Code;
                // A null locale counts as English; "fr-CA" and "FR" both match.
                return locale != null && locale.StartsWith("fr", System.StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception)
            {
                // Any failure reading the locale falls back to English.
                return false;
            }
        }
    }

    public static string Pick(string fr, string en) => IsFrench ? fr : en;
}
