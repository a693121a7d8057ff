// The start of the game here, standing in for the Unity player's launch: it registers the scene
// builders (Scenes.cs) and runs the Player of the engine stand-in.
// dotnet run --project Game.csproj -- [--scene Boot] [--server http://127.0.0.1:12350] [--timescale 1]
using System.Globalization;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "Boot";
            float timeScale = 1f;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--scene":
                        scene = args[i + 1];
                        break;
                    case "--server":
                        Scenes.ServerAddress = args[i + 1].TrimEnd('/');
                        break;
                    case "--timescale":
                        timeScale = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                }
            }
            Player.Version = "1.0.0";
            // The screens a scene's wiring adds start hidden, until the code shows them.
            Player.StartsHidden = t => typeof(BasicController).IsAssignableFrom(t) || typeof(UIToggler).IsAssignableFrom(t)
                || t == typeof(UIPaymentController) || t == typeof(WebCamPhotoCamera) || t == typeof(YesNoQuestion)
                || t == typeof(UIMoveDetailsMenu) || t == typeof(UIDexMenu);
            Player.MapUrl("https://game-assets.example", Scenes.ServerAddress);
            Scenes.Register();
            return Player.Run(scene, timeScale);
        }
    }
}
