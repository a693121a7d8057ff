// Stand-in for the phone gallery plug-in (NativeGallery): there is no gallery here. The picked
// image is the file named by the setting GALLERY_IMAGE when it exists; otherwise the pick is
// cancelled (the callback gets null). The callback is called at once.
using System;
using System.IO;

public static class NativeGallery
{
    public static void GetImageFromGallery(Action<string> callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        string path = Environment.GetEnvironmentVariable("GALLERY_IMAGE");
        callback?.Invoke(!string.IsNullOrEmpty(path) && File.Exists(path) ? path : null);
    }
}
