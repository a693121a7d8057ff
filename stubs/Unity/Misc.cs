// Stand-in for the Unity engine: attributes, logging, the application, settings (PlayerPrefs),
// input, screen and the device. Off a phone: no touches, no location, Android classes throw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
        public MultilineAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        /// <summary>
        /// Unity also has constructors that take two and three types. This stub has only the
        /// one-type constructor, so m_Type1 and m_Type2 stay null unless they are set directly.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message)
        {
            lock (gate)
            {
                Console.Out.WriteLine(message);
                Console.Out.Flush();
            }
        }

        public static void LogError(object message)
        {
            lock (gate)
            {
                Console.Error.WriteLine(message);
            }
        }

        public static void LogException(Exception exception)
        {
            LogError(exception);
        }
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public static class Application
    {
        public static string version
        {
            get { return Player.Version; }
        }

        public static bool isEditor
        {
            // This is always false in this stub, unlike Unity, where it is true when running
            // inside the editor.
            get { return false; }
        }

        public static string persistentDataPath
        {
            get
            {
                // Unity chooses this folder for each platform and has no setting for it. This stub
                // reads UNITY_DATA_PATH or falls back to a folder under the user profile, and
                // creates that folder on every read.
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            Player.Quit();
        }

        // As on a desktop player, nobody is asked: the request is answered at once, and granted.
        // The camera listed still plays nothing.
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return AsyncOperation.Finished();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }
    }

    // Settings kept in a JSON file in Application.persistentDataPath, read at start and written by
    // Save and at quit.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }

        public Vector2 position { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Space = 32
    }

    // No touch screen, keyboard or location service here; `tap` in the Player's input is a click.
    public static class Input
    {
        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetMouseButtonUp(int button)
        {
            // Unity reports every mouse button. Here any button other than 0 is never reported as
            // released.
            return button == 0 && Player.Tapped;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }
    }

    public static class Screen
    {
        public static int width
        {
            // These sizes are fixed in this stub, unlike Unity, which reports the actual window or
            // display size.
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    // Off a phone Unity has no Java VM: the Android classes throw, as they do there.
    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject()
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new Exception("AndroidJavaObject is only available on Android");
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new Exception("AndroidJavaObject is only available on Android");
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new Exception("AndroidJavaClass is only available on Android");
        }
    }

    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }
}
