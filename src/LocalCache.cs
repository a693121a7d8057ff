using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Downloaded images kept as files under Application.persistentDataPath, one file per URL.
/// </summary>
public static class LocalCache
{
    private static string PathFor(string url)
    {
        string folder = Path.Combine(Application.persistentDataPath, "imagecache");
        Directory.CreateDirectory(folder);
        using (SHA1 sha = SHA1.Create())
        {
            return Path.Combine(folder, BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty));
        }
    }

    /// <summary>
    /// Null when the URL is not cached or its bytes are not an image.
    /// </summary>
    public static Texture GetTextureFromCache(string url)
    {
        string file = PathFor(url);
        if (!File.Exists(file))
        {
            return null;
        }
        Texture2D tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(file)))
        {
            return null;
        }
        tex.name = url;
        return tex;
    }

    public static Sprite GetSpriteFromCache(string url)
    {
        Texture2D tex = GetTextureFromCache(url) as Texture2D;
        if (tex == null)
        {
            return null;
        }
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    public static void Set(string url, byte[] bytes)
    {
        if (bytes != null)
        {
            File.WriteAllBytes(PathFor(url), bytes);
        }
    }
}
