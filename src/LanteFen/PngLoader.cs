/*
 * Decodes an embedded PNG into RGBA bytes and builds a point-filtered Unity texture from them.
 * Decode walks the chunks, keeps the header, palette and transparency, and joins the IDAT data. It
 * then inflates that data with zlib, undoes each row's filter, and widens grayscale, RGB, palette
 * and gray-alpha pixels to four bytes. LoadTexture then flips the rows into Unity's bottom-up
 * order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Décodeur PNG minimal pour les sprites embarqués dans les mods :
/// 8 bits par canal, non entrelacés.
/// </summary>
internal static class PngLoader
{
    /// <summary>
    /// La ligne de balayage inférieure du PNG est la première ligne de la texture Unity,
    /// d'où l'inversion ; les pixels sont alignés à leur texel pour rester nets.
    /// </summary>
    public static Texture2D LoadTexture(byte[] png)
    {
        var pixels = Decode(png, out var w, out var h);
        var colors = new Color[w * h];
        for (var y = 0; y < h; y++)
        {
            // This is the byte offset of PNG row h-1-y; with h = 4, texture row 0 reads PNG row 3.
            var src = (h - 1 - y) * w * 4;
            var dst = y * w;
            for (var x = 0; x < w; x++)
            {
                colors[dst + x] = new Color(pixels[src] / 255f, pixels[src + 1] / 255f, pixels[src + 2] / 255f, pixels[src + 3] / 255f);
                src += 4;
            }
        }
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        texture.SetPixels(new Il2CppStructArray<Color>(colors));
        texture.Apply();
        return texture;
    }

    public static byte[] Decode(byte[] png, out int width, out int height)
    {
        // Only the first four signature bytes are compared.
        if (png.Length < 8 || png[0] != 137 || png[1] != 80 || png[2] != 78 || png[3] != 71) throw new InvalidDataException("pas un PNG");
        width = height = 0;
        var colorType = -1;
        byte[] palette = null, transparency = null;
        using var data = new MemoryStream();

        var pos = 8;
        // A chunk is a 4-byte length, a 4-byte type, its data and a 4-byte CRC. The CRC is skipped
        // unread when pos advances past it.
        while (pos + 8 <= png.Length)
        {
            var length = ReadInt(png, pos);
            var type = Encoding.ASCII.GetString(png, pos + 4, 4);
            var dataPos = pos + 8;
            // ReadInt is signed, so a length with its top bit set comes out negative and is
            // rejected here.
            if (length < 0 || dataPos + length > png.Length) throw new InvalidDataException("PNG tronqué");

            switch (type)
            {
                case "IHDR":
                    width = ReadInt(png, dataPos);
                    height = ReadInt(png, dataPos + 4);
                    colorType = png[dataPos + 9];
                    // Byte 8 is the bit depth and byte 12 the interlace method. Any depth other
                    // than 8, or any interlacing, is refused.
                    if (png[dataPos + 8] != 8 || png[dataPos + 12] != 0) throw new NotSupportedException("PNG 8 bits non entrelacé attendu");
                    break;
                case "PLTE":
                    palette = png.AsSpan(dataPos, length).ToArray();
                    break;
                case "tRNS":
                    transparency = png.AsSpan(dataPos, length).ToArray();
                    break;
                case "IDAT":
                    // IDAT chunks form one zlib stream, so their data is appended in order.
                    data.Write(png, dataPos, length);
                    break;
                case "IEND":
                    // Moving pos to the end stops the loop, and continue skips the advance below.
                    pos = png.Length;
                    continue;
            }
            pos = dataPos + length + 4;
        }

        var bpp = colorType switch
        {
            0 => 1,
            2 => 3,
            3 => 1,
            4 => 2,
            6 => 4,
            _ => throw new NotSupportedException($"type de couleur PNG {colorType}"),
        };
        // With no IHDR chunk, width stays 0 and decoding stops here.
        if (width <= 0 || height <= 0) throw new InvalidDataException("PNG sans en-tête");
        if (colorType == 3 && palette == null) throw new InvalidDataException("PNG sans palette");

        var stride = width * bpp;
        // Every row starts with one filter byte. For width 10 in RGBA, stride is 40 and each raw
        // row is 41 bytes.
        var raw = new byte[(stride + 1) * height];
        data.Position = 0;
        using (var inflate = new ZLibStream(data, CompressionMode.Decompress))
        {
            var total = 0;
            // Read may return fewer bytes than asked, so the loop runs until the whole buffer is
            // filled.
            while (total < raw.Length)
            {
                var read = inflate.Read(raw, total, raw.Length - total);
                if (read <= 0) throw new InvalidDataException("données PNG incomplètes");
                total += read;
            }
        }

        var unfiltered = new byte[stride * height];
        for (var row = 0; row < height; row++)
        {
            var filter = raw[row * (stride + 1)];
            var src = row * (stride + 1) + 1;
            var dst = row * stride;
            var prev = dst - stride;
            for (var i = 0; i < stride; i++)
            {
                // Neighbours outside the image count as 0. For row 0, prev is negative but is
                // never read.
                var left = i >= bpp ? unfiltered[dst + i - bpp] : 0;
                var up = row > 0 ? unfiltered[prev + i] : 0;
                var upLeft = row > 0 && i >= bpp ? unfiltered[prev + i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 0: add = 0; break;
                    case 1: add = left; break;
                    case 2: add = up; break;
                    // Integer division floors the average, e.g. (3 + 4) / 2 = 3.
                    case 3: add = (left + up) / 2; break;
                    case 4: add = Paeth(left, up, upLeft); break;
                    default: throw new InvalidDataException($"filtre PNG {filter}");
                }
                // The byte cast wraps modulo 256, e.g. 250 + 10 = 260 becomes 4.
                unfiltered[dst + i] = (byte)(raw[src + i] + add);
            }
        }

        // Colour type 6 is already 8-bit RGBA and needs no expansion.
        if (colorType == 6) return unfiltered;
        var rgba = new byte[width * height * 4];
        for (int p = 0, s = 0, d = 0; p < width * height; p++, s += bpp, d += 4)
            switch (colorType)
            {
                case 0:
                    rgba[d] = rgba[d + 1] = rgba[d + 2] = unfiltered[s];
                    rgba[d + 3] = 255;
                    break;
                case 2:
                    rgba[d] = unfiltered[s]; rgba[d + 1] = unfiltered[s + 1]; rgba[d + 2] = unfiltered[s + 2];
                    rgba[d + 3] = 255;
                    break;
                case 3:
                    var entry = unfiltered[s];
                    if (entry * 3 + 2 >= palette.Length) throw new InvalidDataException("couleur hors palette");
                    rgba[d] = palette[entry * 3]; rgba[d + 1] = palette[entry * 3 + 1]; rgba[d + 2] = palette[entry * 3 + 2];
                    // Palette entries past the end of tRNS stay opaque.
                    rgba[d + 3] = transparency != null && entry < transparency.Length ? transparency[entry] : (byte)255;
                    break;
                case 4:
                    rgba[d] = rgba[d + 1] = rgba[d + 2] = unfiltered[s];
                    rgba[d + 3] = unfiltered[s + 1];
                    break;
            }
        return rgba;
    }

    /// <summary>
    /// Reads a big-endian 32-bit integer.
    /// </summary>
    private static int ReadInt(byte[] bytes, int offset) => (bytes[offset] << 24) | (bytes[offset + 1] << 16)
        | (bytes[offset + 2] << 8) | bytes[offset + 3];

    /// <summary>
    /// The Paeth predictor returns the neighbour closest to left + up - upLeft, preferring left,
    /// then up, on ties. For left 10, up 20, upLeft 15: p = 15, and upLeft is at distance 0, so it
    /// wins.
    /// </summary>
    private static int Paeth(int left, int up, int upLeft)
    {
        var p = left + up - upLeft;
        var pl = Math.Abs(p - left);
        var pu = Math.Abs(p - up);
        var pp = Math.Abs(p - upLeft);
        return pl <= pu && pl <= pp ? left : pu <= pp ? up : upLeft;
    }
}
