/*
 * Loads the icon and world sprites from PNG resources embedded in the mod assembly, and generates
 * a coloured icon when none was read. Load reads BuildingPlugin.Logger and Definition, so both
 * must already be set.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using LanteFen;
using UnityEngine;

namespace ZalbeRia;

/// <summary>
/// Sprites du bâtiment : l'icône du menu de craft et le bâtiment posé au sol,
/// lus dans les ressources de son mod ; à défaut, l'icône est un cadre de couleur.
/// </summary>
internal static class BuildingSprites
{
    public static Sprite Icon, World;

    public static void Load(Assembly assembly)
    {
        try
        {
            // At 24 pixels per unit, a 24-pixel image spans one world unit; the world sprite uses
            // 48.
            Icon = LoadPng(assembly, "sprites/icon.png", 24);
            World = LoadPng(assembly, "sprites/build.png", 48);
        }
        catch (Exception e)
        {
            // An exception while loading the icon also leaves World unloaded, and World gets no
            // generated fallback.
            BuildingPlugin.Logger.LogWarning($"Sprites non chargés ({e.Message}) : sprites temporaires utilisés");
        }
        if (Icon == null) Icon = Generated(BuildingPlugin.Definition.IconColor);
    }

    private static Sprite LoadPng(Assembly assembly, string resource, float pixelsPerUnit)
    {
        using var stream = assembly.GetManifestResourceStream(resource);
        // A missing resource gives null rather than an exception.
        if (stream == null) return null;
        var data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);
        var texture = PngLoader.LoadTexture(data);
        return Keep(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit), texture);
    }

    /// <summary>Icône générée : cadre sombre, croix claire, teinte du bâtiment au centre.</summary>
    private static Sprite Generated(Color color)
    {
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        var pixels = new Color[32 * 32];
        var dark = Color.Lerp(color, Color.black, 0.55f);
        var light = Color.Lerp(color, Color.white, 0.45f);
        for (var y = 0; y < 32; y++)
            for (var x = 0; x < 32; x++)
            {
                // border is the distance to the nearest edge. Rings 0–1 are transparent and rings
                // 2–3 dark, and columns or rows 15–17 form the light cross. For example, x = 1, y
                // = 10 gives 1, which is transparent.
                var border = Math.Min(Math.Min(x, y), Math.Min(31 - x, 31 - y));
                var transparent = border < 2;
                pixels[x + y * 32] = transparent ? Color.clear
                    : border < 4 ? dark
                    : Math.Abs(y - 16) < 2 || Math.Abs(x - 16) < 2 ? light
                    : color;
            }
        texture.SetPixels(pixels);
        texture.Apply();
        return Keep(Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32), texture);
    }

    private static Sprite Keep(Sprite sprite, Texture2D texture)
    {
        // Unity leaves HideAndDontSave objects out of unused-asset unloading, so these sprites and
        // textures persist.
        texture.hideFlags = sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }
}
