/*
 * Maps each image address to one file by hashing it, so the same address finds the same file in
 * later sessions. Set writes the bytes there, and the Get methods decode them back into a
 * Texture2D or a Sprite.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Downloaded images, kept as files under the persistent data path, one per address.
/// </summary>
public static class LocalCache
{
    private static string PathFor(string url)
    {
        using (var sha = SHA1.Create())
        {
            // SHA-1 of the UTF-8 address in hex, with the dashes BitConverter puts between bytes
            // removed: always 40 characters, whatever the address holds.
            string name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty);
            return Path.Combine(Application.persistentDataPath, "images", name);
        }
    }

    /// <summary>
    /// Null when the address was never stored.
    /// </summary>
    public static Texture GetTextureFromCache(string url)
    {
        string path = PathFor(url);
        if (!File.Exists(path))
        {
            return null;
        }
        // The 4x4 size is only a start; LoadImage resizes the texture to the stored image.
        var texture = new Texture2D(4, 4);
        texture.LoadImage(File.ReadAllBytes(path));
        texture.name = url;
        return texture;
    }

    public static Sprite GetSpriteFromCache(string url)
    {
        var texture = GetTextureFromCache(url) as Texture2D;
        if (texture == null)
        {
            return null;
        }
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
    }

    public static void Set(string url, byte[] data)
    {
        string path = PathFor(url);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Overwrites any earlier file for the same address.
        File.WriteAllBytes(path, data);
    }
}
