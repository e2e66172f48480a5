/*
 * Writes every loaded Texture2D, RenderTexture, Material or Sprite to a semicolon-separated text
 * file, one header line followed by one line per object. Each LogAll method gathers objects with
 * Resources.FindObjectsOfTypeAll, creates the file and hands the array to the matching Log method,
 * which can also be called directly with any writer and array. Every description string is
 * optionally added to toFillHashSet and is not written if toExcludeHashSet already holds it. A
 * caller can therefore fill a set from one dump and pass it as the exclude set of a later dump so
 * that only new lines are written. Texture sizes are estimated from per-format byte counts summed
 * over the mip chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public static class LogResourceHelper
{
    public static void LogAllTexture2D(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
    {
        // FindObjectsOfTypeAll also returns loaded assets and inactive or hidden objects, not only
        // objects active in a scene.
        object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D));

        // File.CreateText creates or overwrites the file, and the using block closes the writer
        // even if logging throws.
        using (TextWriter textWriter = File.CreateText(logFilename))
        {
            LogTexture2D(textWriter, textures, true, toFillHashSet, toExcludeHashSet);
        }
    }

    public static void LogAllRenderTexture(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
    {
        object[] renderTextures = Resources.FindObjectsOfTypeAll(typeof(RenderTexture));

        using (TextWriter textWriter = File.CreateText(logFilename))
        {
            LogRenderTextures(textWriter, renderTextures, true, toFillHashSet, toExcludeHashSet);
        }
    }

    public static void LogAllMaterials(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
    {
        object[] materials = Resources.FindObjectsOfTypeAll(typeof(Material));

        using (TextWriter textWriter = File.CreateText(logFilename))
        {
            LogMaterials(textWriter, materials, true, toFillHashSet, toExcludeHashSet);
        }
    }

    public static void LogAllSprites(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
    {
        object[] sprites = Resources.FindObjectsOfTypeAll(typeof(Sprite));

        using (TextWriter textWriter = File.CreateText(logFilename))
        {
            LogSprites(textWriter, sprites, true, toFillHashSet, toExcludeHashSet);
        }
    }

    /// <summary>
    /// A null array writes only the header, when drawHeader is set, and entries that are not
    /// Texture2D are skipped. LogRenderTextures, LogMaterials and LogSprites follow the same steps
    /// with their own type and description.
    /// </summary>
    public static void LogTexture2D(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
        {
            textWriter.WriteLine(GetTexture2DHeader());
        }

        if (textures != null)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                var texture = textures[i] as Texture2D;
                if (texture == null)
                { continue; }
                string description = GetTexture2DDescription(texture);
                // The set is filled before the exclusion check, so it receives every description,
                // including lines left out of the file.
                if (toFillHashSet != null)
                {
                    toFillHashSet.Add(description);
                }
                // Exclusion matches the whole line exactly, so a texture whose size or readable
                // flag changed is written again as new.
                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(description))
                {
                    textWriter.WriteLine(description);
                }
            }
        }
    }

    public static void LogRenderTextures(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
        {
            textWriter.WriteLine(GetRenderTextureHeader());
        }

        if (textures != null)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                var texture = textures[i] as RenderTexture;
                if (texture == null)
                { continue; }
                string description = GetRenderTextureDescription(texture);
                if (toFillHashSet != null)
                {
                    toFillHashSet.Add(description);
                }
                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(description))
                {
                    textWriter.WriteLine(description);
                }
            }
        }
    }

    public static void LogMaterials(TextWriter textWriter, object[] materials, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
        {
            textWriter.WriteLine(GetMaterialHeader());
        }

        if (materials != null)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                var material = materials[i] as Material;

                if (material == null)
                { continue; }
                string description = GetMaterialDescription(material);
                if (toFillHashSet != null)
                {
                    toFillHashSet.Add(description);
                }
                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(description))
                {
                    textWriter.WriteLine(description);
                }
            }
        }
    }

    public static void LogSprites(TextWriter textWriter, object[] sprites, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
    {
        if (drawHeader)
        {
            textWriter.WriteLine(GetSpriteHeader());
        }

        if (sprites != null)
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                var sprite = sprites[i] as Sprite;
                if (sprite == null)
                { continue; }
                string description = GetSpriteDescription(sprite);
                if (toFillHashSet != null)
                {
                    toFillHashSet.Add(description);
                }
                if (toExcludeHashSet == null || !toExcludeHashSet.Contains(description))
                {
                    textWriter.WriteLine(description);
                }
            }
        }
    }

    private static string GetTexture2DHeader()
    {
        // Seven columns, in the order GetTexture2DDescription writes them.
        return "Texture name; width; height;mipmap;format;size in Kb;readable";
    }

    private static string GetTexture2DDescription(Texture2D texture)
    {
        var name = texture.name;
        var width = texture.width;
        var height = texture.height;
        var mipmapCount = texture.mipmapCount;
        var format = texture.format;

        // A negative size means GetTextureSizeInByte does not handle the format, and it is printed
        // as "?".
        int size = GetTextureSizeInByte(width, height, mipmapCount, format);

        var sizeString = size > 0 ? size.ToString() : "?";

        bool isReadable = false;
        // Readability is probed by reading one pixel, and any exception from that call leaves
        // isReadable false.
        try
        {
            texture.GetPixel(0, 0);
            isReadable = true;
        }
        catch (Exception)
        { }

        return string.Format("{0};{1};{2};{3};{4};{5};{6}", name, width, height, mipmapCount, format.ToString(), sizeString, isReadable.ToString());
    }

    private static string GetRenderTextureHeader()
    {
        return "Texture name; width; height;mipmap;format;size in Kb;created";
    }

    private static string GetRenderTextureDescription(RenderTexture renderTexture)
    {
        var name = renderTexture.name;
        var width = renderTexture.width;
        var height = renderTexture.height;
        bool useMipmap = renderTexture.useMipMap;
        var format = renderTexture.format;

        // Without mipmaps the count stays 1. With them, each pass halves both sides while both
        // halves stay above 0, so the count ends at the smaller side: 256x64 steps through 128x32,
        // 64x16, 32x8, 16x4, 8x2 and 4x1, giving 7.
        int mipmapCount = 1;

        if (useMipmap)
        {
            for (int rWidth = renderTexture.width, rHeight = renderTexture.height; (rWidth / 2 > 0 && rHeight / 2 > 0); rHeight /= 2, rWidth /= 2)
            {
                mipmapCount++;
            }
        }

        int size = GetRenderTextureSizeInByte(width, height, mipmapCount, format);

        var sizeString = size > 0 ? size.ToString() : "?";

        // IsCreated reports whether the GPU-side texture currently exists; an uncreated one still
        // gets a size estimate.
        bool isCreated = renderTexture.IsCreated();

        return string.Format("{0};{1};{2};{3};{4};{5};{6}", name, width, height, mipmapCount, format.ToString(), sizeString, isCreated.ToString());
    }

    private static string GetMaterialHeader()
    {
        return "Material name; shader; supported";
    }

    private static string GetMaterialDescription(Material material)
    {
        string name = material.name;
        // A missing shader prints "null" and "n/a" instead of failing.
        string shaderName = material.shader != null ? material.shader.name : "null";
        string supported = material.shader != null ? material.shader.isSupported.ToString() : "n/a";

        return string.Format("{0};{1};{2}", name, shaderName, supported);
    }

    private static string GetSpriteHeader()
    {
        // Matches GetSpriteDescription, which puts the sprite name in front of the full texture
        // description.
        return "Sprite name;" + GetTexture2DHeader();
    }

    private static string GetSpriteDescription(Sprite sprite)
    {
        string name = sprite.name;

        string texture2Dstring = string.Empty;
        var texture2D = sprite.texture;
        if (texture2D != null)
        {
           texture2Dstring = GetTexture2DDescription(texture2D);
        }
        else
        {
            // Reached only when sprite.texture is null, so this yields "null" and the line has two
            // columns instead of the header's eight.
            texture2Dstring = sprite.texture != null ? sprite.texture.name : "null";
        }

        return string.Format("{0};{1}", name, texture2Dstring);
    }

    private static int GetTextureSizeInByte(int width, int height, int mipmapCount, TextureFormat format)
    {
        // Stays -1 for any TextureFormat not listed, and callers print that as "?".
        int size = -1;

        switch (format)
        {
            case TextureFormat.Alpha8:
                size = GetPixelCount(width, height, mipmapCount);
                break;
            case TextureFormat.ARGB4444:
            case TextureFormat.RGB565:
                size = GetPixelCount(width, height, mipmapCount) * 2;
                break;
            case TextureFormat.ARGB32:
            case TextureFormat.RGB24:
            case TextureFormat.RGBA32:
                size = GetPixelCount(width, height, mipmapCount) * 4;
                break;
            // DXT formats are counted per 4x4 block by dividing both sides by 4, then multiplied
            // by 4 (DXT1) or 8 (DXT5) per block.
            case TextureFormat.DXT1:
                size = GetPixelCount(width / 4, height / 4, mipmapCount) * 4;
                break;
            case TextureFormat.DXT5:
                size = GetPixelCount(width / 4, height / 4, mipmapCount) * 8;
                break;
        }

        return size;
    }

    private static int GetRenderTextureSizeInByte(int width, int height, int mipmapCount, RenderTextureFormat format)
    {
        // Starts at 1, so any format other than R8, ARGB32 or Default reports 1 rather than "?".
        int size = 1;

        // Not that accurate but only way to get a little bit precise
        switch (format)
        {
            case RenderTextureFormat.R8:
                size = GetPixelCount(width, height, mipmapCount);
                break;
            case RenderTextureFormat.ARGB32:
            case RenderTextureFormat.Default:
                size = GetPixelCount(width, height, mipmapCount) * 4;
                break;
        }

        return size;
    }

    private static int GetPixelCount(int width, int height, int mipmapCount)
    {
        int size = 0;

        // Runs mipmapCount + 1 times, adding each level's area and halving both sides with integer
        // division: 4x4 with mipmapCount 2 gives 16 + 4 + 1 = 21.
        for (int i = 0; i <= mipmapCount; i++)
        {
            size += width * height;
            width = width / 2;
            height = height / 2;
        }

        return size;
    }
}
