// Doublure d'UnityEngine, moteur qu'aucun registre ne sert ici : seuls les membres qu'appellent
// src/ et l'exemple, sans moteur ni rendu.
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

/// <summary>Couleur RVBA, composantes de 0 à 1.</summary>
public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new(1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f);
    public static Color clear => new(0f, 0f, 0f, 0f);

    /// <summary>Interpolation linéaire, t borné de 0 à 1.</summary>
    public static Color Lerp(Color from, Color to, float t)
    {
        t = Mathf.Clamp(t, 0f, 1f);
        return new(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
            from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    /// <summary>Égalité à la précision d'un float près.</summary>
    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    public static int CeilToInt(float value) => (int)Math.Ceiling(value);
}

public struct Rect(float x, float y, float width, float height)
{
    public float x = x, y = y, width = width, height = height;
}

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
}

[Flags]
public enum HideFlags { HideAndDontSave = 1 }

public enum FilterMode { Point }

public enum TextureWrapMode { Clamp }

public enum TextureFormat { RGBA32 }

/// <summary>Base des objets du moteur.</summary>
public class Object
{
    public HideFlags hideFlags { get; set; }
}

/// <summary>Texture qui garde ses pixels, la première ligne en bas.</summary>
public class Texture2D : Object
{
    private readonly Color[] _pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
        _pixels = new Color[width * height];
    }

    public int width { get; }
    public int height { get; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }

    public void SetPixels(Il2CppStructArray<Color> colors)
    {
        for (var i = 0; i < _pixels.Length; i++) _pixels[i] = colors[i];
    }

    /// <summary>Envoie les pixels à la carte graphique : sans rendu, ils restent ici.</summary>
    public void Apply() { }

    public Color GetPixel(int x, int y) => _pixels[x + y * width];
}

public class Sprite : Object
{
    public Texture2D texture { get; private init; }
    public Rect rect { get; private init; }
    public float pixelsPerUnit { get; private init; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
        new() { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
}

public static class Application
{
    /// <summary>Dossier des données du jeu, fixé par l'hôte.</summary>
    public static string persistentDataPath { get; set; }
}
